/*
 * Sets up a level-select button each time it is enabled and records the chosen level when
 * LoadLevel is called. Unless openLevel is set, OnEnable looks up this level's state for the
 * current game regime and shows either the lock or the level's label, with the Button's
 * interactivity and ButtonMovement press offset set to match. LoadLevel stores the zero-based
 * level index in DataContainer and GameMaster. Both methods need DataContainer.instance and
 * GameMaster.instance to exist first.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Assets.Source.DataControl.GameData;
using Assets.Source.UI;
using Assets.Source.DataControl;
using Assets.Source.Masters;



public class LevelButton : MonoBehaviour {

    [Header("Spites & Text")]
    public GameObject lockGO;
    public Text lvlText;
    public bool openLevel = false, rivals = false;
    public int levelNum = 1;
    public Image avatar;
    public GameObject avatarGO;

    DataContainer.LevelSettings ls;

    private void OnEnable()
    {
        if (!openLevel)
        {
            // levelNum is one-based and the settings list is zero-based, so level 1 reads entry 0.
            ls = DataContainer.instance.levelSettings[levelNum - 1];

            DataContainer.LevelSettings.LevelState state;
            switch (GameMaster.instance.gameRegime)
            {
                case GameRegime.Free:
                    state = ls.stateInFreeRegime;
                    break;
                case GameRegime.Time:
                    state = ls.stateInTimeRegime;
                    break;
                case GameRegime.Rivals:
                    state = ls.stateInRivalsRegime;
                    break;
                // A regime with no matching case is treated as closed, so the button shows as
                // locked.
                default:
                    state = DataContainer.LevelSettings.LevelState.Close;
                    break;
            }

            bool locked = state == DataContainer.LevelSettings.LevelState.Close;

            // Rivals buttons show an avatar instead of a number, so the label text is left as it
            // is here.
            if (rivals)
            {
                if (locked)
                {
                    lockGO.SetActive(true);
                    avatarGO.SetActive(false);
                    gameObject.GetComponent<Button>().interactable = false;
                    // A zero offset keeps a locked button from moving when pressed; unlocked
                    // buttons move down 3 units.
                    GetComponent<ButtonMovement>().pressedOffset = new Vector3(0, 0, 0);
                }
                else
                {
                    lockGO.SetActive(false);
                    avatarGO.SetActive(true);
                    gameObject.GetComponent<Button>().interactable = true;
                    GetComponent<ButtonMovement>().pressedOffset = new Vector3(0, -3, 0);
                }
            }
            else
            {
                if (locked)
                {
                    lockGO.SetActive(true);
                    lvlText.text = string.Empty;
                    gameObject.GetComponent<Button>().interactable = false;
                    GetComponent<ButtonMovement>().pressedOffset = new Vector3(0, 0, 0);
                }
                else
                {
                    lockGO.SetActive(false);
                    lvlText.text = levelNum.ToString();
                    gameObject.GetComponent<Button>().interactable = true;
                    GetComponent<ButtonMovement>().pressedOffset = new Vector3(0, -3, 0);
                }
            }
        }
        else
        {
            // openLevel skips the stored state and always unlocks. avatarGO is null-checked only
            // in this branch, so a plain button may leave it unset.
            lockGO.SetActive(false);
            if(avatarGO != null)
            {
                avatarGO.SetActive(true);
            }
            lvlText.text = levelNum.ToString();
            gameObject.GetComponent<Button>().interactable = true;
            GetComponent<ButtonMovement>().pressedOffset = new Vector3(0, -3, 0);
        }
    }

    /// <summary>
    /// Sets the level mode and the zero-based level index.
    /// </summary>
    public void LoadLevel()
    {
        DataContainer.instance.gameMode = DataContainer.GameModes.LEVEL;

        switch (GameMaster.instance.gameRegime)
        {
            case GameRegime.Free:
                DataContainer.instance.currentLevelFreeRegime = levelNum - 1;
                break;
            case GameRegime.Time:
                DataContainer.instance.currentLevelTimeRegime = levelNum - 1;
                break;
            case GameRegime.Rivals:
                DataContainer.instance.currentLevelRivalsRegime = levelNum - 1;
                break;
        }
        // gameLevel is set even when the regime matches no case above and no per-regime index is
        // stored.
        GameMaster.instance.gameLevel = levelNum - 1;
    }

}
