using UnityEngine;
using System;

namespace Assets.Source.Masters
{
    /// <summary>
    /// Holds the game state and raises onGameStateChange on every change; counts the level time and
    /// keeps the regime, the level and the off-road toggles.
    /// </summary>
    public class GameMaster : MonoBehaviour
    {
        public enum GameState { StartMenu, LevelsMenu, GameTutorial, LevelTutorial, StartLevel, Play, Pause, Win, Lose, ShowAd, ShowAdStart }

        public static GameMaster instance;
        // Listeners get the new state boxed as an object.
        public static event Action<object> onGameStateChange;
        public GameState gameState;
        public GameRegime gameRegime;
        public int gameLevel;
        public GameObject playerCarGO;
        public bool enableCrashes;
        public bool countTime;
        public float timer;
        public bool lowGear, diffLock;

        void Awake()
        {
            instance = this;
        }

        void Update()
        {
            if (countTime)
            {
                timer += Time.deltaTime;
            }
        }

        public void ChangeGameState(GameState state)
        {
            gameState = state;
            if (onGameStateChange != null)
            {
                onGameStateChange(state);
            }
        }

        public void LowGear()
        {
            lowGear = !lowGear;
        }

        public void DiffLock()
        {
            diffLock = !diffLock;
        }

        /// <summary>
        /// Shows the player's car and starts the level time from 0.
        /// </summary>
        public void StartGame()
        {
            playerCarGO.SetActive(true);
            timer = 0;
            countTime = true;
            ChangeGameState(GameState.Play);
        }
    }
}
