/*
 * Switches the visible UI screen and the active camera in response to
 * GameMaster.onGameStateChange, which it listens to only while enabled. GameStateChanged maps each
 * state to a screen and also handles first-run setup, tutorial routing, freezing time on win or
 * lose, and the short loading delay for the ShowAd states. ShowScreen hides every known screen,
 * activates the requested one, moves the MainCamera tag between the menu and game cameras, and
 * starts or stops level audio to match. Start recreates the audio sources and then requests
 * StartMenu.
 */
using UnityEngine;
using Assets.Source.Masters;
using Assets.Source.Audio;
using Assets.Source.DataControl.GameData;
using Assets.Source.Utilities;
using UnityEngine.UI;

public class MenuMaster : MonoBehaviour, IMessaging, ISingleton
{
    /// <summary>
    /// Assigned in Awake; UIMaster.ToRivalsMenu reaches rivalsMenu through it.
    /// </summary>
    public static MenuMaster instance;
    public GameObject UIGame, UIGameCrane, UIStartMenu, UILevelsMenu, ChangeModeMenu, pauseScreen, winScreen, loseScreen, loadingScreen, winScreenRivals;
    public Tutorial tutorial;
    public AdMobOn adMobMan;
    public Button rivalsMenu;
    /// <summary>
    /// Cleared when a level starts and set once WaitForAd's delay ends.
    /// </summary>
    bool adShowed;
    [Header("Cameras")]
    public Camera menuCamera;
    public Camera gameCamera;
    public Camera garageCamera;



	// Use this for initialization
	void Start () {
        AudioMaster.instance.RecreateSources();
        GameMaster.instance.ChangeGameState(GameMaster.GameState.StartMenu);
        // The key only marks that the game has run before; its stored value is never read. The
        // flag set here is kept for the first-run setup on the first LevelsMenu visit.
        if (!PlayerPrefs.HasKey("FirstRun"))
        {
            DataContainer.instance.firstRun = true;
            PlayerPrefs.SetInt("FirstRun", 0);
        }
    }

    void Awake()
    {
        // Awake runs before the Start of scene objects, so others can reach instance from their
        // Start.
        instance = this;
    }

    /// <summary>
    /// Handles each broadcast state. States with no case here, such as GameTutorial, leave the
    /// screens as they are.
    /// </summary>
    void GameStateChanged(object val)
    {
        Debug.Log("Current game state: " + val.ToString());
        // The event carries the state boxed as an object. The payload must be an int or the enum's
        // own boxed value.
        GameMaster.GameState state = (GameMaster.GameState)val;
        switch (state)
        {
            case GameMaster.GameState.StartMenu:
                ShowScreen(UIStartMenu);
                break;
            case GameMaster.GameState.LevelsMenu:

                // A first run is marked by Start, or here while the key is missing. The setup
                // below clears the flag and later visits find the key, so the reset below runs at
                // most once per install.
                if (!PlayerPrefs.HasKey("FirstRun") || DataContainer.instance.firstRun)
                {
                    DataContainer.instance.firstRun = true;
                    PlayerPrefs.SetInt("FirstRun", 0);
                }
                else
                {
                    DataContainer.instance.firstRun = false;
                }
                
                if (DataContainer.instance.firstRun)
                {
                    DataContainer.instance.showControlsSetup = true;
                    DataContainer.instance.showMainTutorial = true;
                    DataContainer.instance.firstRun = false;
                    // The reset runs only on a first run and comes after the tutorial flags are
                    // set; it leaves those flags as they are.
                    DataContainer.instance.resetAllToInitialValues();
                    ShowScreen(ChangeModeMenu);
                }
                else
                {
                    ShowScreen(ChangeModeMenu);
                }
                break;
            case GameMaster.GameState.Play:
                ShowScreen(UIGame);
                break;
            case GameMaster.GameState.StartLevel:
                adShowed = false;
                UIMaster.instance.StartGame();
                GameMaster.instance.StartGame();
                break;
            case GameMaster.GameState.LevelTutorial:
                // On the first pass the general tutorial is shown with nextState LevelTutorial.
                // Closing it re-enters this case with showMainTutorial now false, which shows the
                // level or free-ride message and then leads to StartLevel.
                if (DataContainer.instance.showMainTutorial)
                {
                    GameMaster.instance.ChangeGameState(GameMaster.GameState.GameTutorial);
                    tutorial.nextState = GameMaster.GameState.LevelTutorial;
                    tutorial.UpdateTutorText(DataContainer.instance.gameTutorialMessages);
                    ShowScreen(tutorial.gameObject);
                    DataContainer.instance.showMainTutorial = false;
                    // UIGame is turned back on after ShowScreen hid it, so the HUD stays visible
                    // under the tutorial.
                    UIGame.SetActive(true);
                }
                else
                {
                    
                    if (DataContainer.instance.gameMode == DataContainer.GameModes.LEVEL)
                    {
                        string[] curTutorMessage = new string[] { DataContainer.instance.levelSettings[GameMaster.instance.gameLevel].tutorial };
                        UIMaster.instance.tutorCanvas.UpdateTutorText( curTutorMessage);
                    }
                    else
                    {
                        UIMaster.instance.tutorCanvas.UpdateTutorText(DataContainer.instance.freerideTutorialMessages);
                    }
                    tutorial.nextState = GameMaster.GameState.StartLevel;
                    ShowScreen(tutorial.gameObject);
                    UIGame.SetActive(true);
                }
                break;
            case GameMaster.GameState.Win:
                // Time stays frozen on the result screens; the ShowAd states set it back to 1.
                Time.timeScale = 0;
                AudioMaster.instance.PlayLevelComplete();
                if (GameMaster.instance.gameRegime != GameRegime.Rivals)
                {
                    ShowScreen(winScreen);
                }
                else
                {
                    ShowScreen(winScreenRivals);
                }
                break;
            case GameMaster.GameState.Lose:
                Time.timeScale = 0;
                ShowScreen(loseScreen);
                AudioMaster.instance.PlayLevelFailed();
                break;
            case GameMaster.GameState.ShowAd:
                ShowScreen(loadingScreen);
                // timeScale must be 1 here: WaitForAd waits in scaled time and would never finish
                // at 0.
                Time.timeScale = 1;
                StartCoroutine(WaitForAd(GameMaster.GameState.StartLevel));
                break;
            case GameMaster.GameState.ShowAdStart:
                ShowScreen(loadingScreen);
                Time.timeScale = 1;
                StartCoroutine(WaitForAd(GameMaster.GameState.LevelTutorial));
                break;
            case GameMaster.GameState.Pause:
                ShowScreen(pauseScreen);
                break;
        }
    }

    /// <summary>
    /// Waits 0.5 s of scaled time, marks adShowed, then requests the next state.
    /// </summary>
    System.Collections.IEnumerator WaitForAd(GameMaster.GameState nextScreen)
    {
        yield return new WaitForSeconds(0.5f);
        adShowed = true;
        GameMaster.instance.ChangeGameState(nextScreen);
    }

    /// <summary>
    /// All listed screens are turned off first and the requested one turned on, so exactly one of
    /// them ends up active.
    /// </summary>
    public void ShowScreen(GameObject screen)
    {
        UIGame.SetActive(false);
        UIGameCrane.SetActive(false);

        UIStartMenu.SetActive(false);
		UILevelsMenu.SetActive(false);
		tutorial.gameObject.SetActive(false);
		pauseScreen.SetActive(false);
		winScreen.SetActive(false);
        winScreenRivals.SetActive(false);
        loseScreen.SetActive(false);
        loadingScreen.SetActive(false);
        ChangeModeMenu.SetActive(false);
		screen.SetActive(true);

		// Menu screens and the tutorial use the menu camera; all others, including pause, loading
		// and result screens, use the game camera. The tag moves with it, so Camera.main follows
		// the active camera.
		if(screen == UIStartMenu || screen == UILevelsMenu || screen == tutorial.gameObject || screen == ChangeModeMenu)
		{
			menuCamera.gameObject.SetActive(true);
			menuCamera.tag = "MainCamera";
			gameCamera.gameObject.SetActive(false);
			gameCamera.tag = "Untagged";
		}
        else 
		{
			menuCamera.gameObject.SetActive(false);
			menuCamera.tag = "Untagged";
			gameCamera.gameObject.SetActive(true);
			gameCamera.tag = "MainCamera";
		}

        // Base audio stops on menus, tutorial and result screens, and plays on the HUD, pause and
        // loading screens; Play restarts a source that is already playing.
        if (screen == UIStartMenu || screen == UILevelsMenu || screen == ChangeModeMenu || screen == winScreen || screen == winScreenRivals || screen == loseScreen || screen == tutorial.gameObject)
        {
            if (AudioMaster.instance.basesAudios.Length > 0)
            {
                foreach (AudioSource baseAudio in AudioMaster.instance.basesAudios)
                {
                    baseAudio.Stop();
                }
            }
        }
        else
        {
            if (AudioMaster.instance.basesAudios.Length > 0)
            {
                // The level result sound is stopped only when there is base audio to play.
                AudioMaster.instance.levelResultSource.Stop();
                foreach (AudioSource baseAudio in AudioMaster.instance.basesAudios)
                {
                    baseAudio.Play();
                }
            }
        }

        // If the camera now tagged MainCamera has no AudioSource, the sources are rebuilt.
        if (Camera.main != null && !Camera.main.GetComponent<AudioSource>())
        {
            AudioMaster.instance.RecreateSources();
        }

        // Result screens also silence the background music.
        if (screen == winScreen || screen == loseScreen || screen == winScreenRivals)
        {
            AudioMaster.instance.BGSource.Stop();
        }
    }

    #region ISingleton implementation

    public void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable keeps the static event from calling a
        // disabled or destroyed menu.
        subscribe();
    }

    public void OnDisable()
    {
        unsubscribe();
    }

    public void subscribe()
    {
        GameMaster.onGameStateChange += GameStateChanged;
    }

    public void unsubscribe()
    {
        GameMaster.onGameStateChange -= GameStateChanged;
    }

    /// <summary>
    /// Keeps the first registered instance; if another already exists, this whole GameObject is
    /// destroyed at once.
    /// </summary>
    public void singleton()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            DestroyImmediate(gameObject);
        }
    }

    #endregion
}
