// Stand-in for the Unity engine: only the members that the game's scripts use. Objects, components,
// their lifecycle messages, coroutines and time behave as in Unity; nothing is drawn and no sound is
// made. EngineHost at the bottom is the host's side: it runs frames and unloads the scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // A destroyed object reads as false, as in Unity.
        public static implicit operator bool(Object obj)
        {
            return (object)obj != null && !obj.destroyed;
        }

        /// <summary>
        /// Only a GameObject is accepted here; passing a component throws InvalidCastException,
        /// unlike Unity, which removes just that component.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            ((GameObject)obj).Destroy();
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal GameObject parentObject;
        internal readonly List<GameObject> children = new List<GameObject>();
        readonly List<Component> components = new List<Component>();
        bool active = true;
        /// <summary>
        /// Any string is accepted here, unlike Unity, which throws when a tag that is not defined
        /// is set.
        /// </summary>
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
            AddComponent<Transform>();
        }

        public Transform transform { get { return GetComponent<Transform>(); } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && !destroyed && (parentObject == null || parentObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy)
            {
                Propagate(!was);
            }
        }

        // Sends Awake/OnEnable or OnDisable to this object and to its active children.
        internal void Propagate(bool on)
        {
            foreach (Behaviour behaviour in GetComponents<Behaviour>())
            {
                if (on) behaviour.Enter(); else behaviour.Leave();
            }
            foreach (GameObject child in children.ToArray())
            {
                if (child.active) child.Propagate(on);
            }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            // A RectTransform takes the place of the Transform, as in Unity.
            if (component is Transform) components.RemoveAll(c => c is Transform);
            components.Add(component);
            Behaviour behaviour = component as Behaviour;
            if (behaviour != null && activeInHierarchy) behaviour.Enter();
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        internal void Destroy()
        {
            if (activeInHierarchy) Propagate(false);
            if (parentObject != null) parentObject.children.Remove(this);
            Forget();
        }

        void Forget()
        {
            destroyed = true;
            all.Remove(this);
            foreach (Component component in components) component.destroyed = true;
            foreach (GameObject child in children) child.Forget();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent { get { return gameObject.parentObject == null ? null : gameObject.parentObject.transform; } }

        public void SetParent(Transform newParent)
        {
            bool was = gameObject.activeInHierarchy;
            if (gameObject.parentObject != null) gameObject.parentObject.children.Remove(gameObject);
            gameObject.parentObject = newParent == null ? null : newParent.gameObject;
            if (newParent != null) newParent.gameObject.children.Add(gameObject);
            if (was != gameObject.activeInHierarchy) gameObject.Propagate(!was);
        }
    }

    public class RectTransform : Transform
    {
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here: changing it sends no OnEnable or OnDisable, unlike Unity, which
        /// sends them when an active behaviour is enabled or disabled.
        /// </summary>
        public bool enabled = true;
        internal bool awoken, started;

        internal void Enter()
        {
            if (!awoken)
            {
                awoken = true;
                Send("Awake");
            }
            if (enabled) Send("OnEnable");
        }

        internal virtual void Leave()
        {
            if (enabled) Send("OnDisable");
        }

        // Messages are found by name, public or not, as Unity finds them.
        internal void Send(string message)
        {
            // A Start that returns IEnumerator is invoked and its enumerator dropped, so its body
            // never runs as a coroutine, unlike Unity, which starts it as one.
            MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (method != null) method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<Routine> routines = new List<Routine>();

        public void StartCoroutine(IEnumerator routine)
        {
            Routine started = new Routine { owner = this, body = routine };
            routines.Add(started);
            started.Step();
        }

        public void StopAllCoroutines()
        {
            routines.RemoveAll(r => r.owner == this);
        }

        // Leaving the active hierarchy ends the coroutines too.
        internal override void Leave()
        {
            base.Leave();
            StopAllCoroutines();
        }
    }

    internal class Routine
    {
        internal MonoBehaviour owner;
        internal IEnumerator body;
        internal float wait;

        internal void Step()
        {
            if (!body.MoveNext())
            {
                MonoBehaviour.routines.Remove(this);
                return;
            }
            WaitForSeconds seconds = body.Current as WaitForSeconds;
            wait = seconds == null ? 0 : seconds.seconds;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// Yielding this waits as yielding null does, until after the Updates of the next frame, unlike
    /// Unity, which resumes the routine at the end of the current frame.
    /// </summary>
    public class WaitForEndOfFrame
    {
    }

    public static class Time
    {
        public static float timeScale = 1;
        public static float deltaTime { get; internal set; }
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                return GameObject.all.Where(g => g.activeInHierarchy && g.tag == "MainCamera")
                    .SelectMany(g => g.GetComponents<Camera>()).FirstOrDefault(c => c.enabled);
            }
        }
    }

    public class AudioClip : Object
    {
    }

    public class Sprite : Object
    {
    }

    // No sound is made: a source records the clips it has played.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public readonly List<AudioClip> played = new List<AudioClip>();
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            played.Add(clip);
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void PlayOneShot(AudioClip oneShot)
        {
            played.Add(oneShot);
        }

        void OnDisable()
        {
            isPlaying = false;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public static Quaternion identity { get { return new Quaternion { w = 1 }; } }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public static class Mathf
    {
        // Halves go to the even number, as in Unity.
        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f, MidpointRounding.ToEven);
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Always true here; in Unity it is false in a release player build.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }

        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Held only in memory and cleared by UnloadScene, unlike Unity, where saved keys last
        /// between runs.
        /// </summary>
        internal static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public static bool HasKey(string key)
        {
            return ints.ContainsKey(key);
        }

        public static void SetInt(string key, int value)
        {
            ints[key] = value;
        }
    }

    /// <summary>
    /// The host's side, not Unity's API: runs frames of fixed length and unloads the scene.
    /// </summary>
    public static class EngineHost
    {
        public const float FrameLength = 0.05f;

        public static void RunFrames(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameLength));
            for (int i = 0; i < frames; i++)
            {
                Frame();
            }
        }

        // Start before the first Update, Update while active and enabled, then the coroutines that
        // were waiting when the frame began.
        static void Frame()
        {
            Time.deltaTime = FrameLength * Time.timeScale;
            Routine[] waiting = MonoBehaviour.routines.ToArray();
            Behaviour[] live = GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Behaviour>()).ToArray();
            foreach (Behaviour behaviour in live.Where(b => b.enabled && !b.started))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            foreach (Behaviour behaviour in live.Where(b => b.enabled && b.gameObject.activeInHierarchy))
            {
                behaviour.Send("Update");
            }
            foreach (Routine routine in waiting)
            {
                if (MonoBehaviour.routines.Contains(routine) && (routine.wait -= Time.deltaTime) <= 0.0001f)
                {
                    routine.Step();
                }
            }
        }

        // Every object leaves (OnDisable) and is forgotten; time and saved keys are as at a new start.
        public static void UnloadScene()
        {
            foreach (GameObject root in GameObject.all.Where(g => g.parentObject == null).ToArray())
            {
                root.Destroy();
            }
            GameObject.all.Clear();
            MonoBehaviour.routines.Clear();
            Time.timeScale = 1;
            PlayerPrefs.ints.Clear();
        }
    }
}
