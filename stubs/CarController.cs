// Stand-in for the car-controller asset: the fields that the scripts set and nothing more. The car
// physics is the engine's and is not rebuilt.
using UnityEngine;

public class RCCCarControllerV2 : MonoBehaviour
{
    public bool engineRunning, steeringWheelControl, useAccelerometerForSteer, reverseGear, changingGear, automaticGear;
}

public class RCCUIController : MonoBehaviour
{
    public bool pressing;
    public float input;
}
