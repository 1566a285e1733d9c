/*
 * Drives the game's scene through text commands such as "click Name", "wait seconds" and "call
 * Type.Method args", then checks the report the scene returns, found objects and the singletons'
 * fields. Reports are read line by line: "screens:", "time scale:", "car:" and "buttons:" lines,
 * plus indented "  Name: text" lines for shown texts. Play sends commands in order and keeps only
 * the last report. StartLevel chains the menu clicks that reach a level, Line picks one report
 * line by its prefix, and Shown reads an object's hierarchy activity.
 */
using System;
using System.Linq;
using Assets.Source.Audio;
using Assets.Source.DataControl.GameData;
using Assets.Source.Masters;
using Assets.Source.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test loads the example's scene anew and plays it with a player's commands. The tests are in
/// one class, so they run one after another: the scripts keep static state.
/// </summary>
public class GameTests
{
    /// <summary>
    /// xUnit builds a new GameTests for every fact, so this initializer gives each test its own
    /// scene, starting at the start menu.
    /// </summary>
    GameScene scene = new GameScene();

    // Runs the commands and returns the lines of the last report.
    string[] Play(params string[] commands)
    {
        // With no commands the result is "", which splits into one empty line.
        string report = "";
        foreach (string command in commands)
        {
            // Each report replaces the previous one, so assertions see only the state after the
            // last command; Play("click Pause", "wait 1") reports after the wait.
            report = scene.Command(command);
        }
        // Indented lines keep their leading spaces, so an expected string such as "  TimerText:
        // 00:03" must match a whole line exactly.
        return report.Split(Environment.NewLine);
    }

    // From the start menu through loading and both tutorials to the level's start.
    string[] StartLevel(string regime, string level)
    {
        // The last Next closes the tutorials, so the report comes from the moment the level screen
        // opens, before any in-level time has passed.
        return Play("click Play", "click " + regime, "click " + level, "wait 1", "click Next", "click Next", "click Next");
    }

    static string Line(string[] report, string start)
    {
        // Single throws when no line or more than one line has the prefix, so a missing or doubled
        // "car:" line fails the test.
        return report.Single(line => line.StartsWith(start));
    }

    bool Shown(string name)
    {
        // activeInHierarchy is false when the object or any parent is inactive; activeSelf is used
        // elsewhere where only the object's own flag matters, as when a parent screen is hidden.
        return scene.Find(name).activeInHierarchy;
    }

    [Fact]
    public void Start_OpensOnStartMenuWithMusicSourcesOnMenuCamera()
    {
        Assert.Contains("screens: UIStartMenu", scene.Report().Split(Environment.NewLine));
        Assert.Same(scene.Find("MenuCamera"), Camera.main.gameObject);
        // At start the music source sits on the main camera, which is the menu camera.
        Assert.Same(Camera.main.gameObject, AudioMaster.instance.BGSource.gameObject);
        Assert.True(AudioMaster.instance.BGSource.loop);
        Assert.True(PlayerPrefs.HasKey("FirstRun"));
    }

    [Fact]
    public void LevelsMenu_LocksLevelsByRegime()
    {
        Assert.Contains("screens: ChangeModeMenu", Play("click Play"));
        // The bases' audio is silent on the mode menu.
        Assert.False(AudioMaster.instance.basesAudios[0].isPlaying);
        // A new install: the first visit runs the first-run setup and resets the scene's progress.
        Assert.True(DataContainer.instance.showControlsSetup);
        // Entry 1 of levelSettings is Close in the free regime after the reset.
        Assert.Equal(DataContainer.LevelSettings.LevelState.Close, DataContainer.instance.levelSettings[1].stateInFreeRegime);
        string[] report = Play("click Time");

        Assert.Contains("screens: UILevelsMenu", report);
        Assert.Contains("  Level1Text: 1", report);
        Assert.False(Shown("Level1Lock"));
        // An open level moves 3 units down when pressed; the locked level below has a zero offset
        // and does not move.
        Assert.Equal(new Vector3(0, -3, 0), scene.Find("Level1").GetComponent<ButtonMovement>().pressedOffset);
        Assert.Contains("  Level2Text: ", report);
        Assert.True(Shown("Level2Lock"));
        Assert.False(scene.Find("Level2").GetComponent<Button>().interactable);
        Assert.Equal(new Vector3(0, 0, 0), scene.Find("Level2").GetComponent<ButtonMovement>().pressedOffset);
        Assert.True(Shown("Rival1Avatar"));
        Assert.DoesNotContain("  Rival1Text: 1", report);
        Assert.False(Shown("Rival2Avatar"));
        Assert.True(Shown("Rival2Lock"));
        // A click on a non-interactable button is reported in the first line and changes nothing.
        Assert.Contains("Level2 is not interactable: nothing happens", Play("click Level2")[0]);
    }

    [Fact]
    public void PlayLevel_LoadsThenTutorialsThenCountdownAndTimer()
    {
        // Loading lasts past 0.4 seconds; by 0.6 seconds the first tutorial page is up.
        Assert.Contains("screens: loadingScreen", Play("click Play", "click Free", "click Level1", "wait 0.4"));
        Assert.Contains("  TutorialText: Steer with the arrows and drive with the pedals.", Play("wait 0.2"));
        Assert.Contains("  TutorialText: Crashes count: too many and the level is lost.", Play("click Next"));
        Assert.Contains("  TutorialText: Reach the flag before the time runs out.", Play("click Next"));

        string[] report = Play("click Next", "wait 0.1");
        Assert.Contains("screens: UIGame", report);
        Assert.Contains("  CountDown: 3", report);
        // During the countdown the car is shown but disabled.
        Assert.StartsWith("car: shown enabled=False", Line(report, "car:"));
        // The countdown reads 3 at 0.1 s, 2 at 0.75 s and GO! at 2.05 s; by 3.05 s it is gone and
        // the car is enabled.
        Assert.Contains("  CountDown: 2", Play("wait 0.65"));
        Assert.Contains("  CountDown: GO!", Play("wait 1.3"));
        report = Play("wait 1");
        Assert.StartsWith("car: shown enabled=True", Line(report, "car:"));
        Assert.DoesNotContain(report, line => line.Contains("CountDown"));
        Assert.Contains("  TimerText: 00:03", report);
    }

    [Fact]
    public void HudTimer_RoundsToWholeSecondsBeforeSplitting()
    {
        StartLevel("Free", "Level1");
        // 125.6 s rounds to 126 s, which splits into 126 / 60 = 2 minutes and 126 % 60 = 6
        // seconds, giving "02:06".
        GameMaster.instance.timer = 125.6f;
        // wait 0 produces a fresh report without letting time pass.
        Assert.Contains("  TimerText: 02:06", Play("wait 0"));
    }

    [Fact]
    public void CrashCounter_ShownInLevelModeWithCrashesOnOnly()
    {
        StartLevel("Free", "Level1");
        // The call passes 2 and 5 as the counted and allowed crashes, shown as "2 / 5".
        Assert.Contains("  CrashCounter: 2 / 5", Play("call UIMaster.CountCrashes 2 5"));

        GameMaster.instance.enableCrashes = false;
        Play("wait 0");
        Assert.False(Shown("CrashPanel"));
        // Set back so that in the freeride part only the regime can hide the panel.
        GameMaster.instance.enableCrashes = true;

        // Freeride opens with one tutorial page, so one Next starts it.
        Play("click Pause", "click Menu", "click Back", "click Freeride", "wait 1", "click Next", "wait 0");
        Assert.False(Shown("CrashPanel"));
    }

    [Fact]
    public void Steering_SetsHudAndCarAndIsKeptForTheNextStart()
    {
        StartLevel("Free", "Level1");
        Play("click Pause", "click Gyro");
        // Gyro hides both the wheel and the arrows and steers by accelerometer.
        Assert.False(Shown("SteeringWheel") || scene.Find("LeftArrow").activeSelf);
        Assert.True(scene.car.useAccelerometerForSteer);
        Play("click Arrows");
        Assert.True(!Shown("SteeringWheel") && scene.Find("LeftArrow").activeSelf);
        Assert.False(scene.car.useAccelerometerForSteer || scene.car.steeringWheelControl);
        Play("click Wheel");
        Assert.Equal(DataContainer.ControlTypes.WHEEL, DataContainer.instance.controlType);

        // Cleared by hand so that after Restart a true value can only come from the stored
        // controlType.
        scene.car.steeringWheelControl = false;
        Play("click Restart", "wait 1");
        Assert.True(Shown("SteeringWheel") && !Shown("LeftArrow"));
        Assert.True(scene.car.steeringWheelControl);
        Assert.False(scene.car.useAccelerometerForSteer);
    }

    [Fact]
    public void Freeride_RescueAndGearbox()
    {
        Play("click Freeride", "wait 1", "click Next");
        Assert.Contains("  TutorialText: Drive anywhere; the rescue button puts the car back on the road.", Play("click Next"));
        string[] report = Play("click Next", "wait 0.1");
        // Freeride shows the rescue button and activates its rescue checkpoint.
        Assert.Contains("Rescue", Line(report, "buttons:"));
        Assert.True(scene.Find("RescueCP").activeSelf);
        // Freeride has neither a timer nor a crash counter.
        Assert.DoesNotContain(report, line => line.Contains("TimerText") || line.Contains("CrashCounter"));

        // The first GearBox click selects reverse and plays the gear-shift sound; the second
        // selects automatic forward.
        Assert.Contains("reverseGear=True changingGear=False automaticGear=False", Line(Play("click GearBox"), "car:"));
        Assert.Equal(AudioMaster.instance.gearShift, AudioMaster.instance.soundSource.played.Last());
        Assert.Contains("reverseGear=False changingGear=False automaticGear=True", Line(Play("click GearBox"), "car:"));
        // Moving the scrollbar to 1 and back to the middle must leave the car out of reverse.
        UIMaster.instance.gearBoxScrollbar.value = 1;
        UIMaster.instance.gearBoxScrollbar.value = 0.5f;
        Assert.False(scene.car.reverseGear);

        Play("call UIMaster.DefaultGear");
        Assert.True(Shown("GearD") && !Shown("GearR"));
        // DefaultGear shows D, hides R, and turns off the Reverse button and its image while Gas
        // stays on.
        Assert.False(scene.Find("Reverse").GetComponent<Button>().enabled || scene.Find("Reverse").GetComponent<Image>().enabled);
        Assert.True(scene.Find("Gas").GetComponent<Button>().enabled && scene.Find("Gas").GetComponent<Image>().enabled);
        // Disabling the gear box turns off the GearD button but leaves GearR enabled.
        Play("call UIMaster.GearBoxEnable false");
        Assert.False(scene.Find("GearD").GetComponent<Button>().enabled);
        Assert.True(scene.Find("GearR").GetComponent<Button>().enabled);
    }

    [Fact]
    public void LowGearAndDiffLock_SwapButtonsAndAreOffAtLevelStart()
    {
        StartLevel("Free", "Level1");
        // Each Off button switches its option on and swaps which of the pair is shown.
        Play("click LowOff", "click DiffLockOff");
        Assert.True(GameMaster.instance.lowGear && GameMaster.instance.diffLock);
        Assert.True(Shown("LowOn") && !Shown("LowOff") && Shown("DiffLockOn") && !Shown("DiffLockOff"));

        // Restart turns both options off again.
        Play("click Pause", "click Restart", "wait 1");
        Assert.False(GameMaster.instance.lowGear || GameMaster.instance.diffLock);
        Assert.True(!Shown("LowOn") && Shown("LowOff") && !Shown("DiffLockOn") && Shown("DiffLockOff"));
    }

    [Fact]
    public void Pause_FreezesTimeAndHidesCountdown_ResumeAndMapToggle()
    {
        StartLevel("Free", "Level1");
        Play("wait 0.1");
        string[] report = Play("click Pause", "wait 1");
        // Read after one second of pause; with time scale 0 the timer must not move.
        float timer = GameMaster.instance.timer;
        Assert.Contains("screens: pauseScreen", report);
        Assert.Contains("time scale: 0", report);
        // activeSelf is used because the pause screen hides the game screen that holds the
        // countdown.
        Assert.False(scene.Find("CountDown").activeSelf);
        Assert.Equal(timer, GameMaster.instance.timer);

        report = Play("click Resume");
        Assert.Contains("screens: UIGame", report);
        Assert.Contains("time scale: 1", report);
        // The map toggles the time scale: 0 while open, 1 when closed.
        Assert.Contains("time scale: 0", Play("click Map"));
        Assert.Contains("time scale: 1", Play("click Map"));
    }

    [Fact]
    public void Win_RivalsRegimeShowsTimesAndRivalAndStopsMusic()
    {
        StartLevel("Rivals", "Rival1");
        // The arguments are the bonus, the level time of 50 s and the best time of 45 s; the
        // rival's 01:00 does not come from them.
        string[] report = Play("wait 3", "call UIMaster.UpdateWinScreen 150 50 45");

        Assert.Contains("screens: winScreenRivals", report);
        Assert.Contains("  LevelTimeRivals: 00:50", report);
        Assert.Contains("  RivalTime: 01:00", report);
        Assert.Contains("time scale: 0", report);
        Assert.Equal("150", UIMaster.instance.bonusText.text);
        Assert.Equal("00:45", UIMaster.instance.bestLevelTimeText.text);
        // The win screen reuses the rival's list avatar as an override sprite.
        Assert.Same(scene.Find("Rival1Avatar").GetComponent<Image>().sprite, scene.Find("RivalAvatar").GetComponent<Image>().overrideSprite);
        Assert.True(UIMaster.instance.nextLevelButton.interactable);
        Assert.False(AudioMaster.instance.BGSource.isPlaying);
        Assert.Equal(AudioMaster.instance.levelComplete, AudioMaster.instance.levelResultSource.played.Last());
    }

    [Fact]
    public void Lose_ClearsInputsCentresWheelAndFreezesTime()
    {
        StartLevel("Free", "Level1");
        UIMaster.instance.inputs[0].pressing = true;
        UIMaster.instance.inputs[0].input = 1;
        // A pressed input and a wheel turned 60 degrees about z (sin 30° = 0.5, cos 30° ≈ 0.87)
        // are set so the lose screen's reset can be seen.
        UIMaster.instance.steeringWheel.localRotation = new Quaternion { z = 0.5f, w = 0.87f };

        string[] report = Play("call UIMaster.UpdateLoseScreen", "wait 1");
        float timer = GameMaster.instance.timer;
        Assert.False(UIMaster.instance.inputs[0].pressing);
        Assert.Equal(0f, UIMaster.instance.inputs[0].input);
        Assert.Equal(Quaternion.identity, UIMaster.instance.steeringWheel.localRotation);
        Assert.Contains("screens: loseScreen", report);
        Assert.Contains("time scale: 0", report);
        Assert.Equal(AudioMaster.instance.levelFailed, AudioMaster.instance.levelResultSource.played.Last());
        Play("wait 1");
        Assert.Equal(timer, GameMaster.instance.timer);
    }

    [Fact]
    public void NextLevel_TakesThePlayedRegimesNextLevel_RestartGoesToCountdown()
    {
        StartLevel("Time", "Level1");
        // Next on the win screen moves only the played regime's level index; the free regime's
        // index stays 0.
        Play("wait 3", "call UIMaster.UpdateWinScreen 150 50 45", "click Next");
        // The next level's tutorial text is set before its loading ends.
        Assert.Equal("Cross the river without crashing.", UIMaster.instance.tutorCanvas.tutText[0]);
        Assert.Equal(1, DataContainer.instance.currentLevelTimeRegime);
        Assert.Equal(0, DataContainer.instance.currentLevelFreeRegime);
        Assert.True(Shown("Level2Objects") && !Shown("Level1Objects"));
        Assert.Contains("  TutorialText: Cross the river without crashing.", Play("wait 1"));

        Play("click Next", "wait 3", "call UIMaster.UpdateWinScreen 150 50 45");
        // Restart from the win screen loads again and then skips the tutorials, going straight to
        // the countdown.
        Assert.Contains("screens: loadingScreen", Play("click Restart"));
        string[] report = Play("wait 0.6");
        Assert.Contains("screens: UIGame", report);
        Assert.Contains("  CountDown: 3", report);
    }

    [Fact]
    public void NextLevel_DoesNotGoPastTheLastLevel()
    {
        StartLevel("Free", "Level1");
        // Two wins move the free regime from index 0 to index 2, the last level, whose Next button
        // is then not interactable.
        Play("call UIMaster.UpdateWinScreen 150 50 45", "click Next", "wait 1", "click Next");
        Play("call UIMaster.UpdateWinScreen 150 50 45", "click Next", "wait 1", "click Next");
        Play("call UIMaster.UpdateWinScreen 150 50 45");
        Assert.False(UIMaster.instance.nextLevelButton.interactable);

        // Calling NextLevel directly at the last level keeps the index at 2.
        Play("call UIMaster.NextLevel");
        Assert.Equal(2, DataContainer.instance.currentLevelFreeRegime);
        Assert.Equal(2, GameMaster.instance.gameLevel);
        Assert.Contains("  TutorialText: Climb the hill in low gear.", Play("wait 1"));
    }

    [Fact]
    public void BackToMenu_HidesCar_RivalsButtonOpensRivalsList()
    {
        StartLevel("Free", "Level1");
        // Menu hides the car in the same report; the mode menu appears after the wait.
        Assert.StartsWith("car: hidden", Line(Play("click Pause", "click Menu"), "car:"));
        Assert.Contains("screens: ChangeModeMenu", Play("wait 0"));
        // Having been shown once, the main tutorial is off for later starts.
        Assert.False(DataContainer.instance.showMainTutorial);

        Play("click Rivals", "click Rival1", "wait 1", "click Next", "call UIMaster.UpdateWinScreen 150 50 45");
        // The Rivals button on the win screen opens the levels list in the Rivals regime and keeps
        // the car hidden.
        string[] report = Play("click Rivals");
        Assert.Contains("screens: UILevelsMenu", report);
        Assert.StartsWith("car: hidden", Line(report, "car:"));
        Assert.Equal(GameRegime.Rivals, GameMaster.instance.gameRegime);
    }
}
