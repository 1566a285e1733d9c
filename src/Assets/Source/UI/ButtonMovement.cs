using UnityEngine;

namespace Assets.Source.UI
{
    /// <summary>
    /// How far a button moves while it is pressed.
    /// </summary>
    public class ButtonMovement : MonoBehaviour
    {
        public Vector3 pressedOffset;
    }
}
