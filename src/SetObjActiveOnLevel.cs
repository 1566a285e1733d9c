using UnityEngine;
using Assets.Source.Masters;

/// <summary>
/// Holds the scene objects of each level and shows only those of the level being played.
/// </summary>
public class SetObjActiveOnLevel : MonoBehaviour
{
    public GameObject[] levelObjects;

    public void SetActiveAndInactiveObjects()
    {
        for (int i = 0; i < levelObjects.Length; i++)
        {
            levelObjects[i].SetActive(i == GameMaster.instance.gameLevel);
        }
    }
}
