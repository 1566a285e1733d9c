// Stand-in for the ad component: MenuMaster only holds it, so it is empty.
using UnityEngine;

public class AdMobOn : MonoBehaviour
{
}
