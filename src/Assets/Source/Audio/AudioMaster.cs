using UnityEngine;

namespace Assets.Source.Audio
{
    /// <summary>
    /// Plays the music and the sounds on sources that sit on the main camera.
    /// </summary>
    public class AudioMaster : MonoBehaviour
    {
        public static AudioMaster instance;
        [Header("Clips")]
        public AudioClip levelMusic;
        public AudioClip startSound;
        public AudioClip buttonClick;
        public AudioClip gearShift;
        public AudioClip levelComplete;
        public AudioClip levelFailed;
        // The base loops that the scene gives; MenuMaster stops and restarts them.
        public AudioSource[] basesAudios;
        public AudioSource BGSource, levelResultSource, soundSource;

        void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Puts new sources on the main camera's object, so the sounds follow the active camera.
        /// </summary>
        public void RecreateSources()
        {
            GameObject cameraGO = Camera.main.gameObject;
            BGSource = cameraGO.AddComponent<AudioSource>();
            BGSource.loop = true;
            levelResultSource = cameraGO.AddComponent<AudioSource>();
            soundSource = cameraGO.AddComponent<AudioSource>();
        }

        public void StopPlaying()
        {
            BGSource.Stop();
            levelResultSource.Stop();
        }

        public void PLayLevelBG()
        {
            BGSource.clip = levelMusic;
            BGSource.Play();
        }

        public void PlayStartSound()
        {
            soundSource.PlayOneShot(startSound);
        }

        public void ButtonClick()
        {
            soundSource.PlayOneShot(buttonClick);
        }

        public void GearShift()
        {
            soundSource.PlayOneShot(gearShift);
        }

        public void PlayLevelComplete()
        {
            levelResultSource.clip = levelComplete;
            levelResultSource.Play();
        }

        public void PlayLevelFailed()
        {
            levelResultSource.clip = levelFailed;
            levelResultSource.Play();
        }
    }
}
