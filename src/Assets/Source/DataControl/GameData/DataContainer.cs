using UnityEngine;
using System;

namespace Assets.Source.DataControl.GameData
{
    /// <summary>
    /// The game's data: mode, controls, the levels and the player's progress in each regime, and the
    /// tutorial texts and flags.
    /// </summary>
    public class DataContainer : MonoBehaviour
    {
        public enum GameModes { LEVEL, FREERIDE }
        public enum ControlTypes { ARROW, WHEEL, GYRO }

        [Serializable]
        public class LevelSettings
        {
            public enum LevelState { Open, Close }

            public string tutorial;
            public LevelState stateInFreeRegime, stateInTimeRegime, stateInRivalsRegime;
        }

        public static DataContainer instance;
        public GameModes gameMode;
        public ControlTypes controlType;
        public LevelSettings[] levelSettings;
        [Header("Tutorial")]
        public string[] gameTutorialMessages;
        public string[] freerideTutorialMessages;
        [Header("Progress")]
        public int currentLevelFreeRegime;
        public int currentLevelTimeRegime;
        public int currentLevelRivalsRegime;
        public bool firstRun, showControlsSetup, showMainTutorial;

        void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Puts the progress back to a new game: every regime at its first level, which is the only
        /// open one. The tutorial flags are left as they are.
        /// </summary>
        public void resetAllToInitialValues()
        {
            currentLevelFreeRegime = 0;
            currentLevelTimeRegime = 0;
            currentLevelRivalsRegime = 0;
            for (int i = 0; i < levelSettings.Length; i++)
            {
                LevelSettings.LevelState state = i == 0 ? LevelSettings.LevelState.Open : LevelSettings.LevelState.Close;
                levelSettings[i].stateInFreeRegime = state;
                levelSettings[i].stateInTimeRegime = state;
                levelSettings[i].stateInRivalsRegime = state;
            }
        }
    }
}
