// Stand-in for Unity's UI and events modules, and the scene-management namespace: only the members
// that the game's scripts use. Nothing is drawn; a tap is an onClick.Invoke().
using System;

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Text : MonoBehaviour
    {
        public string text;
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite, overrideSprite;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Scrollbar : Selectable
    {
        float current;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        // Kept in 0..1; another value than the one held raises onValueChanged with it.
        public float value
        {
            get { return current; }
            set
            {
                float clamped = Math.Clamp(value, 0f, 1f);
                if (clamped == current) return;
                current = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        Action calls;

        public void AddListener(Action call) { calls += call; }
        public void RemoveAllListeners() { calls = null; }
        public void Invoke() { if (calls != null) calls(); }
    }

    public class UnityEvent<T0>
    {
        Action<T0> calls;

        public void AddListener(Action<T0> call) { calls += call; }
        public void RemoveAllListeners() { calls = null; }
        public void Invoke(T0 arg0) { if (calls != null) calls(arg0); }
    }
}

namespace UnityEngine.SceneManagement
{
    // The scripts only name this namespace; a namespace with no type would not reach them.
    public static class SceneManager
    {
    }
}
