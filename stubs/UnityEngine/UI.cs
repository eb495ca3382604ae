// Stand-in for Unity's UI: the text, slider and button components and the click event that the
// battle scripts use.
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        event UnityAction listeners;

        public void AddListener(UnityAction call) => listeners += call;

        public void Invoke() => listeners?.Invoke();
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text;
    }

    public class Slider : MonoBehaviour
    {
        float current;

        /// <summary>
        /// Starts at 0, unlike Unity's slider, whose maxValue starts at 1.
        /// </summary>
        public float maxValue;

        /// <summary>Kept between 0 and maxValue, as a bar shows it.</summary>
        public float value
        {
            get => current;
            set => current = Math.Max(0, Math.Min(value, maxValue));
        }
    }

    public class Button : MonoBehaviour
    {
        public readonly Events.UnityEvent onClick = new Events.UnityEvent();
    }
}
