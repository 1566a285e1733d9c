// Plays Unity's part for the game's scene: creates its objects, fills their inspector fields, wires
// its buttons as the scene's persistent calls and runs frames. A player's taps come in as commands.
// Art is a blank placeholder: sprites and clips are empty, named objects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Assets.Source.Audio;
using Assets.Source.DataControl.GameData;
using Assets.Source.Masters;
using Assets.Source.UI;
using UnityEngine;
using UnityEngine.UI;
using LevelState = Assets.Source.DataControl.GameData.DataContainer.LevelSettings.LevelState;

public class GameScene
{
    /// <summary>
    /// Every object made through Make, in creation order; Find, Click, Call and Report search only
    /// this list, so objects that the game's scripts create themselves are never reached by a
    /// command.
    /// </summary>
    readonly List<GameObject> made = new List<GameObject>();
    /// <summary>
    /// The top-level screens, all made hidden; Report names those that are shown, in creation
    /// order.
    /// </summary>
    readonly List<GameObject> screens = new List<GameObject>();
    /// <summary>
    /// Kept so Report can print the controller's own public fields after every command.
    /// </summary>
    public readonly RCCCarControllerV2 car;

    /// <summary>
    /// Unloads the last scene, builds this one and runs its first frame.
    /// </summary>
    public GameScene()
    {
        // Clears the engine's object list, coroutines, time scale and saved keys first, so
        // Camera.main and the frames see only the objects built below.
        EngineHost.UnloadScene();

        // Objects made shown get Awake and OnEnable inside AddComponent, before the fields below
        // are filled, so those messages see default values; Start only runs in the frame at the
        // end, once every field is set.
        GameMaster game = Add<GameMaster>("GameMaster", null);
        game.enableCrashes = true;
        DataContainer data = Add<DataContainer>("DataContainer", null);
        // Level sets the time and rivals states together, so level 1 starts open everywhere, level
        // 2 only in free ride, and level 3 nowhere.
        data.levelSettings = new[]
        {
            Level("Reach the flag before the time runs out.", LevelState.Open, LevelState.Open),
            Level("Cross the river without crashing.", LevelState.Open, LevelState.Close),
            Level("Climb the hill in low gear.", LevelState.Close, LevelState.Close)
        };
        data.gameTutorialMessages = new[] { "Steer with the arrows and drive with the pedals.", "Crashes count: too many and the level is lost." };
        data.freerideTutorialMessages = new[] { "Drive anywhere; the rescue button puts the car back on the road." };
        data.showMainTutorial = true;

        AudioMaster audio = Add<AudioMaster>("AudioMaster", null);
        audio.levelMusic = new AudioClip { name = "level music" };
        audio.startSound = new AudioClip { name = "start" };
        audio.buttonClick = new AudioClip { name = "click" };
        audio.gearShift = new AudioClip { name = "gear shift" };
        audio.levelComplete = new AudioClip { name = "level complete" };
        audio.levelFailed = new AudioClip { name = "level failed" };
        AudioSource baseLoop = Add<AudioSource>("BaseLoop", audio.gameObject);
        baseLoop.clip = new AudioClip { name = "wind" };
        baseLoop.loop = true;
        audio.basesAudios = new[] { baseLoop };

        // Only this camera carries the MainCamera tag and it is shown, so Camera.main returns it;
        // AudioMaster.RecreateSources puts its sources on whichever object that is.
        Camera menuCamera = Add<Camera>("MenuCamera", null);
        menuCamera.tag = "MainCamera";
        // Made hidden, so it gets no Awake or OnEnable and is never Camera.main until something
        // shows it.
        Camera gameCamera = Add<Camera>("GameCamera", null, false);
        // Hidden until GameMaster.StartGame shows playerCarGO, which is this object.
        car = Add<RCCCarControllerV2>("PlayerCar", null, false);
        game.playerCarGO = car.gameObject;
        SetObjActiveOnLevel levelObjects = Add<SetObjActiveOnLevel>("SetObjActiveOnLevel", null);
        // Only the first set is shown, matching gameLevel's default of 0;
        // SetActiveAndInactiveObjects shows just the set whose index equals gameLevel.
        levelObjects.levelObjects = new[] { Make("Level1Objects", levelObjects.gameObject), Make("Level2Objects", levelObjects.gameObject, false), Make("Level3Objects", levelObjects.gameObject, false) };

        UIMaster ui = Add<UIMaster>("UIMaster", null);
        ui.setActInact = levelObjects;
        ui.rescueCP = Make("RescueCP", null, false);
        MenuMaster menu = Add<MenuMaster>("MenuMaster", null);
        menu.menuCamera = menuCamera;
        menu.gameCamera = gameCamera;

        GameObject start = menu.UIStartMenu = Screen("UIStartMenu");
        Btn("Play", start, ui.OpenLevelsMenu);
        // Listeners run in the order added: StartFreeride first, then the state change, so
        // onGameStateChange handlers see whatever StartFreeride set.
        Btn("Freeride", start, () => { ui.StartFreeride(); game.ChangeGameState(GameMaster.GameState.ShowAdStart); });

        GameObject modes = menu.ChangeModeMenu = Screen("ChangeModeMenu");
        GameObject levels = menu.UILevelsMenu = Screen("UILevelsMenu");
        // Each pass of foreach has its own regime variable, so each lambda keeps its own button's
        // value: the Free button sets Free rather than the last value, Rivals.
        foreach (GameRegime regime in Enum.GetValues(typeof(GameRegime)))
        {
            Button button = Btn(regime.ToString(), modes, () => { game.gameRegime = regime; menu.ShowScreen(levels); });
            if (regime == GameRegime.Rivals)
            {
                menu.rivalsMenu = button;
            }
        }
        Btn("Back", modes, ui.OpenStartMenu);
        // Sized by the level count and filled below at index i - 1, since level numbers start at
        // 1.
        ui.rivalAvatars = new Image[data.levelSettings.Length];
        // For i = 1 this makes Level1 with its Level1Text label and Rival1 with its Rival1Avatar
        // image; both buttons carry levelNum 1 and only the second is marked rivals.
        for (int i = 1; i <= data.levelSettings.Length; i++)
        {
            LevelButton level = LevelBtn("Level" + i, levels, i, game);
            level.lvlText = Label("Level" + i + "Text", level.gameObject);
            LevelButton rival = LevelBtn("Rival" + i, levels, i, game);
            rival.rivals = true;
            rival.avatar = ui.rivalAvatars[i - 1] = Add<Image>("Rival" + i + "Avatar", rival.gameObject);
            rival.avatar.sprite = new Sprite { name = "rival " + i };
            rival.avatarGO = rival.avatar.gameObject;
        }

        GameObject tutorialScreen = Screen("tutorial");
        // The Tutorial lands on a hidden screen, so it is not awoken or enabled until the screen
        // is shown; the menu and the UI hold the same component.
        menu.tutorial = ui.tutorCanvas = tutorialScreen.AddComponent<Tutorial>();
        ui.tutorCanvas.messageText = Label("TutorialText", tutorialScreen);
        Btn("Next", tutorialScreen, ui.CloseTutorial);

        GameObject hud = menu.UIGame = Screen("UIGame");
        ui.CraneUI = menu.UIGameCrane = Screen("UIGameCrane");
        // The timer label is itself active but its panel is hidden, so Report lists no timer until
        // TimerPanel is shown.
        ui.timerTexts = new[] { Label("TimerText", Make("TimerPanel", hud, false)) };
        ui.crashCounter = Label("CrashCounter", Make("CrashPanel", hud));
        ui.countDown = Label("CountDown", hud).gameObject;
        ui.countDown.SetActive(false);
        Btn("Pause", hud, ui.PauseOn);
        Btn("Map", hud, ui.MapBtn);
        // Each on/off pair shares one handler; the off button starts shown and its on twin hidden.
        ui.lowOffButton = Btn("LowOff", hud, ui.LowGear).gameObject;
        ui.lowOnButton = Btn("LowOn", hud, ui.LowGear).gameObject;
        ui.lowOnButton.SetActive(false);
        ui.diffLockOffButton = Btn("DiffLockOff", hud, ui.DiffLock).gameObject;
        ui.diffLockOnButton = Btn("DiffLockOn", hud, ui.DiffLock).gameObject;
        ui.diffLockOnButton.SetActive(false);
        // No listener from here: clicking this or any button made with null passes the checks in
        // Click and then does nothing unless a script adds one.
        ui.gearBoxButton = Btn("GearBox", hud, null);
        ui.gearBoxScrollbar = Add<Scrollbar>("GearBoxScrollbar", hud);
        ui.gearboxD = Btn("GearD", hud, null).gameObject;
        ui.gearboxR = Btn("GearR", hud, null).gameObject;
        // Each pedal is a Button with an Image and an RCCUIController; Report prints none of the
        // controller's fields.
        ui.inputs = new[] { Pedal("Gas", hud), Pedal("Reverse", hud) };
        ui.steeringWheel = Make("SteeringWheel", hud).AddComponent<RectTransform>();
        ui.arrows = new[] { Pedal("LeftArrow", hud).gameObject, Pedal("RightArrow", hud).gameObject };
        ui.rescueBtn = Btn("Rescue", hud, null).gameObject;
        ui.rescueBtn.SetActive(false);

        GameObject pause = menu.pauseScreen = Screen("pauseScreen");
        Btn("Resume", pause, ui.PauseOff);
        Btn("Wheel", pause, ui.ControlsDriveWheel);
        Btn("Gyro", pause, ui.ControlsGyro);
        Btn("Arrows", pause, ui.ControlsArrows);
        Btn("Restart", pause, ui.Restart);
        Btn("Menu", pause, ui.ToMainMenu);
        ui.kostilUIcloseWindow = Make("CloseWindow", pause);

        GameObject win = menu.winScreen = Screen("winScreen");
        ui.bonusText = Label("Bonus", win);
        ui.levelTimeText = Label("LevelTime", win);
        ui.bestLevelTimeText = Label("BestLevelTime", win);
        // Next, Restart and Menu repeat across screens; Find returns the one on the screen that is
        // shown.
        ui.nextLevelButton = Btn("Next", win, ui.NextLevel);
        Btn("Restart", win, ui.Restart);
        Btn("Menu", win, ui.ToMainMenu);

        GameObject winRivals = menu.winScreenRivals = Screen("winScreenRivals");
        ui.levelTimeTextRivalsRegime = Label("LevelTimeRivals", winRivals);
        ui.rivalsTimeTextRivalsRegime = Label("RivalTime", winRivals);
        ui.rivalAvatar = Add<Image>("RivalAvatar", winRivals);
        Btn("Next", winRivals, ui.NextLevel);
        Btn("Rivals", winRivals, ui.ToRivalsMenu);

        GameObject lose = menu.loseScreen = Screen("loseScreen");
        Btn("Restart", lose, ui.Restart);
        Btn("Menu", lose, ui.ToMainMenu);
        menu.loadingScreen = Screen("loadingScreen");
        Label("Loading", menu.loadingScreen).text = "Loading...";

        // A time of 0 still runs one frame, as RunFrames takes at least one: Start reaches each
        // enabled behaviour on a shown object, then Update runs.
        EngineHost.RunFrames(0);
    }

    /// <summary>
    /// Time and rivals take one shared state; free ride takes its own.
    /// </summary>
    static DataContainer.LevelSettings Level(string tutorial, LevelState free, LevelState timeAndRivals)
    {
        return new DataContainer.LevelSettings { tutorial = tutorial, stateInFreeRegime = free, stateInTimeRegime = timeAndRivals, stateInRivalsRegime = timeAndRivals };
    }

    /// <summary>
    /// The parent is set before the active flag, and Add adds components only after both, so a
    /// component on a hidden object or under a hidden parent gets no Awake or OnEnable until it is
    /// shown in the hierarchy.
    /// </summary>
    GameObject Make(string name, GameObject parent, bool active = true)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent.transform);
        }
        go.SetActive(active);
        made.Add(go);
        return go;
    }

    T Add<T>(string name, GameObject parent, bool active = true) where T : Component, new()
    {
        return Make(name, parent, active).AddComponent<T>();
    }

    GameObject Screen(string name)
    {
        GameObject screen = Make(name, null, false);
        screens.Add(screen);
        return screen;
    }

    Text Label(string name, GameObject parent)
    {
        return Add<Text>(name, parent);
    }

    Button Btn(string name, GameObject parent, Action onClick)
    {
        Button button = Add<Button>(name, parent);
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        return button;
    }

    RCCUIController Pedal(string name, GameObject parent)
    {
        GameObject pedal = Btn(name, parent, null).gameObject;
        pedal.AddComponent<Image>();
        return pedal.AddComponent<RCCUIController>();
    }

    /// <summary>
    /// level is still null when the lambda is made but is assigned before this method returns, and
    /// the lambda reads it only on a click, so it calls this button's LoadLevel and then asks
    /// GameMaster for ShowAdStart.
    /// </summary>
    LevelButton LevelBtn(string name, GameObject parent, int levelNum, GameMaster game)
    {
        LevelButton level = null;
        GameObject go = Btn(name, parent, () => { level.LoadLevel(); game.ChangeGameState(GameMaster.GameState.ShowAdStart); }).gameObject;
        go.AddComponent<ButtonMovement>();
        level = go.AddComponent<LevelButton>();
        level.levelNum = levelNum;
        // The lock is made shown as a child of the button, so it hides along with the levels
        // screen.
        level.lockGO = Make(name + "Lock", go);
        return level;
    }

    /// <summary>
    /// The object of that name, the shown one first where several share it.
    /// </summary>
    public GameObject Find(string name)
    {
        // OrderByDescending puts shown objects first and, being stable, keeps creation order
        // within each group: with the win screen shown, Restart finds that screen's button; with
        // no Restart shown, it finds the pause screen's, made first. An unknown name gives null.
        return made.Where(g => g.name == name).OrderByDescending(g => g.activeInHierarchy).FirstOrDefault();
    }

    /// <summary>
    /// Runs one command line (click NAME, call NAME.METHOD ARGS, wait SECONDS) and returns what it
    /// says, followed by the report of what is shown.
    /// </summary>
    public string Command(string line)
    {
        // Empty entries are dropped, so extra spaces between words do no harm.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string said = "";
        // A line of fewer than two words, even a bare wait or click, falls to the help text.
        switch (words.Length > 1 ? words[0] : "")
        {
            case "click":
                said = Click(words[1]);
                break;
            case "call":
                // The second word splits on dots into object and method, and the remaining words
                // are the arguments: call UIMaster.PauseOn gives target UIMaster, PauseOn and no
                // arguments.
                said = Call(words[1].Split('.'), words.Skip(2).ToArray());
                break;
            case "wait":
                // Read with the invariant culture, so 0.5 means the same everywhere; at 0.05 s a
                // frame that runs 10 frames. An unparsable number throws FormatException, which
                // Program prints as an error.
                EngineHost.RunFrames(float.Parse(words[1], CultureInfo.InvariantCulture));
                break;
            default:
                said = "commands: click NAME, call NAME.METHOD ARGS, wait SECONDS\n";
                break;
        }
        return said + Report();
    }

    string Click(string name)
    {
        // Find prefers a shown object, so a hidden button is reached only when no shown object has
        // that name; the checks below then say why nothing happens.
        GameObject go = Find(name);
        Button button = go == null ? null : go.GetComponent<Button>();
        if (button == null)
        {
            return "no button " + name + "\n";
        }
        if (!go.activeInHierarchy)
        {
            return name + " is hidden: nothing happens\n";
        }
        if (!button.interactable || !button.enabled)
        {
            return name + " is not interactable: nothing happens\n";
        }
        button.onClick.Invoke();
        return "";
    }

    string Call(string[] target, string[] args)
    {
        GameObject go = Find(target[0]);
        // A missing object or a target with no method part leaves the loop empty and falls through
        // to the message below. Components are tried in the order added, the Transform first.
        foreach (Component component in go == null || target.Length < 2 ? new Component[0] : go.GetComponents<Component>())
        {
            // The first public method, inherited ones included, with that name and argument count
            // wins, in the first component that has one.
            MethodInfo method = component.GetType().GetMethods().FirstOrDefault(m => m.Name == target[1] && m.GetParameters().Length == args.Length);
            if (method != null)
            {
                // Each word is converted to its parameter's type with the invariant culture, so
                // 2.5 becomes a float; a word that does not convert throws, and Program prints the
                // error.
                object[] values = method.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
                // DoNotWrapExceptions lets the method's own exception reach Program rather than a
                // TargetInvocationException, so its own message is printed. The call runs even on
                // a hidden object.
                method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, values, null);
                return "";
            }
        }
        return "no method " + string.Join(".", target) + " taking " + args.Length + " arguments\n";
    }

    /// <summary>
    /// The screens shown, each Text shown as "Name: text", the buttons shown, the time scale and
    /// the car controller's fields.
    /// </summary>
    public string Report()
    {
        StringBuilder report = new StringBuilder();
        report.AppendLine("screens: " + string.Join(", ", screens.Where(s => s.activeInHierarchy).Select(s => s.name)));
        foreach (GameObject go in made.Where(g => g.activeInHierarchy && g.GetComponent<Text>() != null))
        {
            report.AppendLine("  " + go.name + ": " + go.GetComponent<Text>().text);
        }
        // Shown buttons in creation order; one that is not interactable or is disabled is marked
        // (off), and Click refuses it.
        IEnumerable<Button> buttons = made.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Button>()).Where(b => b != null);
        report.AppendLine("buttons: " + string.Join(", ", buttons.Select(b => b.gameObject.name + (b.interactable && b.enabled ? "" : " (off)"))));
        report.AppendLine("time scale: " + Time.timeScale.ToString(CultureInfo.InvariantCulture));
        // DeclaredOnly keeps the controller's own fields and leaves out inherited ones such as
        // name and enabled; enabled is printed on its own.
        FieldInfo[] fields = typeof(RCCCarControllerV2).GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
        report.AppendLine("car: " + (car.gameObject.activeSelf ? "shown" : "hidden") + " enabled=" + car.enabled + " " + string.Join(" ", fields.Select(f => f.Name + "=" + f.GetValue(car))));
        return report.ToString();
    }
}
