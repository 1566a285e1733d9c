/*
 * Drives the in-game HUD and the buttons on the pause, win, lose and menu screens, reading and
 * writing shared state on the GameMaster and DataContainer singletons. Update refreshes the level
 * timer and shows or hides the crash counter every frame. StartGame and StartFreeride prepare a
 * run, and StartGame ends by launching a countdown coroutine that keeps the player car's
 * RCCCarControllerV2 disabled until it shows GO!. Control-scheme choices are applied to that
 * controller and stored in DataContainer.controlType, so ApplyControls can restore them on the
 * next start. Screen changes are requested through GameMaster.ChangeGameState, not by toggling
 * screens here.
 */
using Assets.Source.DataControl.GameData;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;

namespace Assets.Source.Masters
{
    public class UIMaster : MonoBehaviour, Utilities.ISingleton
    {
        /// <summary>
        /// Awake assigns this on every instance, so the last one to wake wins; singleton() keeps
        /// the first one instead.
        /// </summary>
        public static UIMaster instance;
        public Text bonusText;
        public Text crashCounter;
        [Header("Screens")]
        public Tutorial tutorCanvas;
        public GameObject CraneUI;
        /// <summary>
        /// Each text's parent object is the panel that Update shows while time counts and StartGame
        /// hides.
        /// </summary>
        public Text[] timerTexts;
        /// <summary>
        /// DefaultGear pairs index 0 with the drive indicator and index 1 with reverse;
        /// UpdateLoseScreen clears every entry.
        /// </summary>
        public RCCUIController[] inputs;
        public GameObject chooseSteeringScreen, gearboxD, gearboxR;
        public Button nextLevelButton;
        public Scrollbar gearBoxScrollbar;
        public Button gearBoxButton;
        public GameObject startMenuCar, countDown;


        // Car parameters
        [Header("OffRoad Buttons")]
        public GameObject lowOffButton;
        public GameObject lowOnButton;
        public GameObject diffLockOffButton;
        public GameObject diffLockOnButton;
        [Header("Controls")]
        public RectTransform steeringWheel;
        public GameObject[] arrows;
        public GameObject rescueBtn;
        public GameObject rescueCP;
        public GameObject craneButton;
        public GameObject kostilUIcloseWindow;
        public SetObjActiveOnLevel setActInact;



        /// <summary>
        /// Refetched from the current player car on each ChangeGear call rather than cached once.
        /// </summary>
        private RCCCarControllerV2 rcc;
        [Header("Winscreens")]
        public Text levelTimeText;
        public Text bestLevelTimeText;
        public Text levelTimeTextRivalsRegime;
        public Text rivalsTimeTextRivalsRegime;
        public Image rivalAvatar;
        /// <summary>
        /// Indexed by GameMaster.gameLevel in UpdateWinScreen, so it needs an entry for every level
        /// index that can be reached.
        /// </summary>
        public Image[] rivalAvatars;
        void Awake()
        {
            instance = this;
        }

        void Update()
        {
            // The timer is shown only while GameMaster counts time in LEVEL mode; otherwise the
            // panels stay as last set.
            if (GameMaster.instance.countTime && DataContainer.instance.gameMode == DataContainer.GameModes.LEVEL)
            {
                foreach (var timer in timerTexts)
                {
                    if (!timer.transform.parent.gameObject.activeSelf)
                    {
                        timer.transform.parent.gameObject.SetActive(true);
                    }
                    // The seconds are rounded first and then split, e.g. 125.6 rounds to 126,
                    // giving 2 and 6 and showing "02:06". Minutes are not capped, so 6000 shows
                    // "100:00".
                    int num = Mathf.RoundToInt(GameMaster.instance.timer);
                    int min = num / 60;
                    num = num % 60;
                    timer.text = min.ToString("00") + ":" + num.ToString("00");
                }
            }

            // The crash counter is hidden when crashes are off or in free ride and shown
            // otherwise. The activeSelf checks skip SetActive calls when nothing would change.
            if (!GameMaster.instance.enableCrashes || DataContainer.instance.gameMode == DataContainer.GameModes.FREERIDE)
            {
                if (crashCounter.transform.parent.gameObject.activeSelf)
                {
                    crashCounter.transform.parent.gameObject.SetActive(false);
                }
            }
            else
            {
                if (!crashCounter.transform.parent.gameObject.activeSelf)
                {
                    crashCounter.transform.parent.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Puts the gear display back to drive: reverse and its input lose their button and image,
        /// and drive gets them back. NextLevel and Restart call this before the next run.
        /// </summary>
        public void DefaultGear()
        {
            gearboxR.SetActive(false);
            inputs[1].gameObject.GetComponent<Button>().enabled = false;
            inputs[1].gameObject.GetComponent<Image>().enabled = false;

            gearboxD.SetActive(true);
            inputs[0].gameObject.GetComponent<Button>().enabled = true;
            inputs[0].gameObject.GetComponent<Image>().enabled = true;
        }

        /// <summary>
        /// Only the indicator that is currently active is changed; an inactive one keeps its
        /// earlier button state.
        /// </summary>
        public void GearBoxEnable(bool enable)
        {
            if (gearboxR.activeSelf)
            {
                gearboxR.GetComponent<Button>().enabled = enable; 
            }
            if (gearboxD.activeSelf)
            {
                gearboxD.GetComponent<Button>().enabled = enable;
            }
        }

        /// <summary>
        /// Hides the crane UI and timer panels (Update shows the timers again once time counts),
        /// restarts level music, and shows the rescue controls only in free ride.
        /// </summary>
        public void StartGame()
        {
            CraneUI.SetActive(false);

            foreach (var item in timerTexts)
            {

                item.transform.parent.gameObject.SetActive(false);
            }
            Audio.AudioMaster.instance.StopPlaying();
            Audio.AudioMaster.instance.PLayLevelBG();

            // LowGear and DiffLock are the same handlers the toggle buttons use; each swaps its
            // button pair and then calls the GameMaster method of the same name.
            if (GameMaster.instance.lowGear)
            {
                LowGear();
            }

            if (GameMaster.instance.diffLock)
            {
                DiffLock();
            }
            if (DataContainer.instance.gameMode == DataContainer.GameModes.FREERIDE)
            {
                rescueBtn.SetActive(true);
                rescueCP.SetActive(true);

            }
            else
            {
                rescueBtn.SetActive(false);
                rescueCP.SetActive(false);

            }
            // Reapplies the stored control scheme to the car object in use for this run.
            ApplyControls();
            // Cancels a countdown still running from an earlier start, along with any other
            // coroutine on this component, before the new one begins.
            StopAllCoroutines();
            StartCoroutine(LevelBGMusicOn());
        }

        /// <summary>
        /// Shows a 3-2-1 countdown with the car's controller disabled, then re-enables it at GO!
        /// and hides the countdown.
        /// </summary>
        private IEnumerator LevelBGMusicOn()
        {

            yield return null;
            countDown.SetActive(true);

            Audio.AudioMaster.instance.StopPlaying();
            Audio.AudioMaster.instance.PLayLevelBG();
            Audio.AudioMaster.instance.PlayStartSound();
            // Each step waits 0.65 s of scaled time, so the count takes about 1.95 s plus 0.65 s
            // on GO!. With timeScale at 0 it stalls.
            int timer = 3;
            var wfs = new WaitForSeconds(0.65f);

            RCCCarControllerV2 rcc = GameMaster.instance.playerCarGO.GetComponent<RCCCarControllerV2>();

            // The engine is marked running while the controller is off, so the car can't be driven
            // until the countdown ends.
            rcc.engineRunning = true;
            rcc.enabled = false;

            Text textCountDown = countDown.GetComponent<Text>();

            while (timer>0)
            {
                // Post-decrement shows the value before reducing it: "3" is shown and timer
                // becomes 2.
                textCountDown.text = (timer--).ToString();

                // If the state leaves Play partway through, the countdown is hidden and the
                // controller turned back on, but the loop still runs to its end and sets GO!.
                if (GameMaster.instance.gameState != GameMaster.GameState.Play)
                {
                    countDown.SetActive(false);
                    rcc.enabled = true;
                }       

                yield return wfs;
            }
            textCountDown.text = "GO!";
            rcc.enabled = true;
            yield return wfs;
            countDown.SetActive(false);
        }


        public void MapBtn()
        {
            // Toggles between paused and normal speed; any timeScale other than 1 becomes 1.
            Time.timeScale = Time.timeScale == 1 ? 0 : 1;
        }

        /// <summary>
        /// Switches to free ride, and the tutorial leads to LevelsMenu when closed. Listeners are
        /// removed before they are added, so repeated calls don't stack handlers.
        /// </summary>
        public void StartFreeride()
        {
            DataContainer.instance.gameMode = DataContainer.GameModes.FREERIDE;
            tutorCanvas.nextState = GameMaster.GameState.LevelsMenu;
            tutorCanvas.UpdateTutorText(DataContainer.instance.freerideTutorialMessages);
            Audio.AudioMaster.instance.ButtonClick();
            gearBoxScrollbar.onValueChanged.RemoveAllListeners();
            gearBoxScrollbar.onValueChanged.AddListener((float value) => { ChangeGear(value); });
            gearBoxButton.onClick.RemoveAllListeners();
            // The button flips the scrollbar between 0 and 1, and that change fires onValueChanged
            // and so ChangeGear.
            gearBoxButton.onClick.AddListener(() => { gearBoxScrollbar.value = gearBoxScrollbar.value == 0 ? 1 : 0; Audio.AudioMaster.instance.GearShift(); });
            // The mode was just set to FREERIDE, so this branch always shows the rescue controls.
            if (DataContainer.instance.gameMode == DataContainer.GameModes.FREERIDE)
            {
                rescueBtn.SetActive(true);
                rescueCP.SetActive(true);


            }
            else
            {
                rescueBtn.SetActive(false);
                rescueCP.SetActive(false);
            }

            ApplyControls();
        }

        /// <summary>
        /// Maps DataContainer.controlType onto the HUD and the car. ARROW shows the arrows, WHEEL
        /// shows the wheel, GYRO hides both and turns on accelerometer steering. GYRO leaves
        /// steeringWheelControl as it was, and any other value changes nothing.
        /// </summary>
        public void ApplyControls()
        {
            if (DataContainer.instance.controlType == DataContainer.ControlTypes.ARROW)
            {
                steeringWheel.gameObject.SetActive(false);
                foreach (var arrow in arrows)
	            {
		            arrow.SetActive(true);
	            }
                GameMaster.instance.playerCarGO.GetComponent<RCCCarControllerV2>().steeringWheelControl = false;
                GameMaster.instance.playerCarGO.GetComponent<RCCCarControllerV2>().useAccelerometerForSteer = false;
            }
            else if (DataContainer.instance.controlType == DataContainer.ControlTypes.WHEEL)
            {
                steeringWheel.gameObject.SetActive(true);
                foreach (var arrow in arrows)
                {
                    arrow.SetActive(false);
                }
                GameMaster.instance.playerCarGO.GetComponent<RCCCarControllerV2>().steeringWheelControl = true;
                GameMaster.instance.playerCarGO.GetComponent<RCCCarControllerV2>().useAccelerometerForSteer = false;
            }
            else if (DataContainer.instance.controlType == DataContainer.ControlTypes.GYRO)
            {
                steeringWheel.gameObject.SetActive(false);
                foreach (var arrow in arrows)
                {
                    arrow.SetActive(false);
                }
                GameMaster.instance.playerCarGO.GetComponent<RCCCarControllerV2>().useAccelerometerForSteer = true;
            }
        }



        /// <summary>
        /// For ten frames, checked before each end-of-frame wait, hides kostilUIcloseWindow
        /// whenever the state is Pause.
        /// </summary>
        IEnumerator kostilEnumerator()
        {
            int i = 0;

            while(i<10)
            {
                if (GameMaster.instance.gameState == GameMaster.GameState.Pause)
                {
                    kostilUIcloseWindow.SetActive(false);
                }

                yield return new WaitForEndOfFrame();

                i++;
            }
        }
        /// <summary>
        /// Applies the wheel scheme at once, like the WHEEL branch of ApplyControls, and stores it
        /// so later ApplyControls calls restore it.
        /// </summary>
        public void ControlsDriveWheel()
        {
            steeringWheel.gameObject.SetActive(true);
            foreach (var arrow in arrows)
            {
                arrow.SetActive(false);
            }
            GameMaster.instance.playerCarGO.GetComponent<RCCCarControllerV2>().steeringWheelControl = true;
            GameMaster.instance.playerCarGO.GetComponent<RCCCarControllerV2>().useAccelerometerForSteer = false;
            DataContainer.instance.controlType = DataContainer.ControlTypes.WHEEL;

            StartCoroutine(kostilEnumerator());
        }

        /// <summary>
        /// Like the GYRO branch of ApplyControls, this leaves steeringWheelControl untouched.
        /// </summary>
        public void ControlsGyro()
        {
            steeringWheel.gameObject.SetActive(false);
            foreach (var arrow in arrows)
            {
                arrow.SetActive(false);
            }
            GameMaster.instance.playerCarGO.GetComponent<RCCCarControllerV2>().useAccelerometerForSteer = true;
            DataContainer.instance.controlType = DataContainer.ControlTypes.GYRO;
            StartCoroutine(kostilEnumerator());
        }

        public void ControlsArrows()
        {
            steeringWheel.gameObject.SetActive(false);
            foreach (var arrow in arrows)
            {
                arrow.SetActive(true);
            }
            GameMaster.instance.playerCarGO.GetComponent<RCCCarControllerV2>().steeringWheelControl = false;
            GameMaster.instance.playerCarGO.GetComponent<RCCCarControllerV2>().useAccelerometerForSteer = false;
            DataContainer.instance.controlType = DataContainer.ControlTypes.ARROW;
            StartCoroutine(kostilEnumerator());
        }

        /// <summary>
        /// E.g. crashNum 2 with limit 5 shows "2 / 5".
        /// </summary>
        public void CountCrashes(int crashNum, int limit)
        {
            crashCounter.text = crashNum + " / " + limit;
        }


        public void OpenLevelsMenu()
        {
            GameMaster.instance.ChangeGameState(GameMaster.GameState.LevelsMenu);
            Audio.AudioMaster.instance.ButtonClick();
        }

        public void OpenStartMenu()
        {
            GameMaster.instance.ChangeGameState(GameMaster.GameState.StartMenu);
            Audio.AudioMaster.instance.ButtonClick();
        }

        /// <summary>
        /// Steps through the tutorial's messages and leaves to its nextState after the last one.
        /// With 3 messages, indices 0 and 1 advance and index 2 exits.
        /// </summary>
        public void CloseTutorial()
        {
            if (tutorCanvas.currentMessage + 1 < tutorCanvas.tutText.Length)
            {
                tutorCanvas.NextMessage();
            }
            else
            {
                GameMaster.instance.ChangeGameState(tutorCanvas.nextState);
            }
            Audio.AudioMaster.instance.ButtonClick();
        }

        /// <summary>
        /// The current regime's level counter advances only if levelSettings holds another level.
        /// At the last level the counters stay, but the tutorial text update and the ShowAdStart
        /// request still happen.
        /// </summary>
        public void NextLevel()
        {
            DefaultGear();
            switch (GameMaster.instance.gameRegime)
            {
                case GameRegime.Free:
                    if (DataContainer.instance.currentLevelFreeRegime + 1 < DataContainer.instance.levelSettings.Length)
                    {
                        DataContainer.instance.currentLevelFreeRegime += 1;
                        Debug.Log("Next level: " + DataContainer.instance.currentLevelFreeRegime + " Regime: Free");
                        // gameLevel, not the regime counter, is what indexes levelSettings below
                        // and rivalAvatars on the win screen.
                        GameMaster.instance.gameLevel += 1;
                        setActInact.SetActiveAndInactiveObjects();

                    }
                    break;
                case GameRegime.Time:
                    if (DataContainer.instance.currentLevelTimeRegime + 1 < DataContainer.instance.levelSettings.Length)
                    {
                        DataContainer.instance.currentLevelTimeRegime += 1;
                        Debug.Log("Next level: " + DataContainer.instance.currentLevelTimeRegime + " Regime: Time");
                        GameMaster.instance.gameLevel += 1;
                        setActInact.SetActiveAndInactiveObjects();
                    }
                    break;
                case GameRegime.Rivals:
                    if (DataContainer.instance.currentLevelRivalsRegime + 1 < DataContainer.instance.levelSettings.Length)
                    {
                        DataContainer.instance.currentLevelRivalsRegime += 1;
                        Debug.Log("Next level: " + DataContainer.instance.currentLevelRivalsRegime + " Regime: Rivals");
                        GameMaster.instance.gameLevel += 1;
                        setActInact.SetActiveAndInactiveObjects();
                    }
                    break;
                default:
                    break;
            }
            Audio.AudioMaster.instance.ButtonClick();
            // Wraps the level's single tutorial string as a one-message array; gameLevel must be a
            // valid index into levelSettings.
            string[] curTutorMessage = new string[] { DataContainer.instance.levelSettings[GameMaster.instance.gameLevel].tutorial };
            tutorCanvas.UpdateTutorText(curTutorMessage);
            GameMaster.instance.ChangeGameState(GameMaster.GameState.ShowAdStart);
        }

        public void Restart()
        {
            Audio.AudioMaster.instance.ButtonClick();
            DefaultGear();
            // MenuMaster handles ShowAd by showing the loading screen and moving to StartLevel
            // after a short wait.
            GameMaster.instance.ChangeGameState(GameMaster.GameState.ShowAd);
        }

        public void PauseOn()
        {
            Audio.AudioMaster.instance.ButtonClick();
            // Scaled time is frozen before the state change; the countdown is hidden as well,
            // since its waits stall while paused.
            Time.timeScale = 0;
            GameMaster.instance.ChangeGameState(GameMaster.GameState.Pause);
            countDown.SetActive(false);
        }

        public void PauseOff()
        {
            Audio.AudioMaster.instance.ButtonClick();
            Time.timeScale = 1;
            GameMaster.instance.ChangeGameState(GameMaster.GameState.Play);
        }

        /// <summary>
        /// Only the TimeSpan minutes and seconds parts are used, so hours drop out: 3725 s shows
        /// "02:05". Fractional seconds are cut off, so 59.9 shows "00:59".
        /// </summary>
        public string FormatTime(double seconds)
        {
            TimeSpan t = TimeSpan.FromSeconds(seconds);
            return string.Format("{0:D2}:{1:D2}", t.Minutes,t.Seconds);
        }

        /// <summary>
        /// Fills both the normal and rivals win screens, then requests Win; MenuMaster picks which
        /// of the two to show.
        /// </summary>
        public void UpdateWinScreen(int bonus, double levelTime, double bestLevelTime)
        {
            Audio.AudioMaster.instance.ButtonClick();
            bonusText.text = bonus.ToString();
            levelTimeText.text = FormatTime(levelTime);
            bestLevelTimeText.text = FormatTime(bestLevelTime);
            levelTimeTextRivalsRegime.text = FormatTime(levelTime);
            // The rival time is 1.2 times the player's, e.g. 50 s gives 60 s, shown as "01:00".
            rivalsTimeTextRivalsRegime.text = FormatTime(levelTime*1.2);
            rivalAvatar.overrideSprite = rivalAvatars[GameMaster.instance.gameLevel].sprite;
            int curLevel;
            switch (GameMaster.instance.gameRegime)
            {
                case GameRegime.Free:
                    curLevel = DataContainer.instance.currentLevelFreeRegime;
                    break;
                case GameRegime.Time:
                    curLevel = DataContainer.instance.currentLevelTimeRegime;
                    break;
                case GameRegime.Rivals:
                    curLevel = DataContainer.instance.currentLevelRivalsRegime;
                    break;
                default:
                    curLevel = 0;
                    if (Debug.isDebugBuild)
                    {
                        Debug.Log("No regime 's been chosen");
                    }
                    break;
            }
            // The next-level button is disabled only at the active regime's last level; with 10
            // levels, index 9 disables it. An unknown regime counts as level 0.
            if (curLevel + 1 == DataContainer.instance.levelSettings.Length)
            {
                nextLevelButton.interactable = false;
            }
            else
            {
                nextLevelButton.interactable = true;
            }
            GameMaster.instance.ChangeGameState(GameMaster.GameState.Win);
        }

        public void UpdateLoseScreen()
        {
            // Clears every on-screen input's pressed state and value and recentres the wheel
            // graphic, so no held input carries into the next attempt.
            foreach (var item in inputs)
            {
                item.pressing = false;
                item.input = 0;
            }
            steeringWheel.localRotation = Quaternion.identity;
            GameMaster.instance.ChangeGameState(GameMaster.GameState.Lose);
        }

        public void ToMainMenu()
        {
            GameMaster.instance.ChangeGameState(GameMaster.GameState.LevelsMenu);
            // The player car is hidden while the menu is shown.
            GameMaster.instance.playerCarGO.SetActive(false);
        }

        public void ToRivalsMenu()
        {
            GameMaster.instance.ChangeGameState(GameMaster.GameState.LevelsMenu);
            GameMaster.instance.playerCarGO.SetActive(false);
            // Invokes the rivals button's click handlers as if it had been pressed, after the
            // levels menu is requested.
            MenuMaster.instance.rivalsMenu.onClick.Invoke();
        }


        IEnumerator GearBoxKostil()
        {
            rcc = GameMaster.instance.playerCarGO.GetComponent<RCCCarControllerV2>();
            var wfs = new WaitForSeconds(0.5f);

            while (true)
            {
                yield return wfs;
                if (rcc.reverseGear)
                {
                    gearBoxScrollbar.value = 0;
                    rcc.changingGear = false;
                    rcc.automaticGear = true;
                    rcc.reverseGear = false;
                }
                else
                {
                    gearBoxScrollbar.value = 1;
                    rcc.changingGear = false;
                    rcc.automaticGear = false;
                    rcc.reverseGear = true;
                }
                gearBoxScrollbar.value = gearBoxScrollbar.value == 0 ? 1 : 0;
            }
        }

        /// <summary>
        /// Rounds the scrollbar value: 0 selects automatic forward driving and 1 selects reverse.
        /// RoundToInt rounds 0.5 to even, so 0.5 counts as 0.
        /// </summary>
        public void ChangeGear(float val)
        {
            rcc = GameMaster.instance.playerCarGO.GetComponent<RCCCarControllerV2>();
            int gear = Mathf.RoundToInt(val);
            if (gear==0)
            {
                rcc.changingGear = false;
                rcc.automaticGear = true;
                rcc.reverseGear = false;
            }
            else
            {
                rcc.changingGear = false;
                rcc.automaticGear = false;
                rcc.reverseGear = true;
            }
        }


        /// <summary>
        /// Which button is shown depends on GameMaster.lowGear as read before GameMaster.LowGear is
        /// called: with the flag on, the off button appears.
        /// </summary>
        public void LowGear()
        {
            if (GameMaster.instance.lowGear)
            {
                lowOnButton.SetActive(false);
                lowOffButton.SetActive(true);
            }
            else
            {
                lowOnButton.SetActive(true);
                lowOffButton.SetActive(false);
            }

            GameMaster.instance.LowGear();
        }

        /// <summary>
        /// Same pattern as LowGear, reading diffLock before GameMaster.DiffLock runs.
        /// </summary>
        public void DiffLock()
        {
            if (GameMaster.instance.diffLock)
            {
                diffLockOnButton.SetActive(false);
                diffLockOffButton.SetActive(true);
            }
            else
            {
                diffLockOnButton.SetActive(true);
                diffLockOffButton.SetActive(false);
            }

            GameMaster.instance.DiffLock();
        }



        #region ISingleton implementation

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
}
