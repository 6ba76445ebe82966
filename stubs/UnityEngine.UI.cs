// A stand-in for the Unity engine's UI and event system: only what the game calls.
using System;

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
    }

    public class Slider : Component
    {
        float current;
        public SliderEvent onValueChanged = new();

        // A new value calls the listeners with it.
        public float value
        {
            get => current;
            // Any float is stored as given, unlike Unity's Slider, which first clamps the value to
            // its minValue and maxValue.
            set
            {
                if (current == value) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }

        internal override Object Clone()
        {
            var copy = (Slider)base.Clone();
            copy.onValueChanged = new();
            return copy;
        }

        public class SliderEvent
        {
            Action<float> listeners;
            public void AddListener(Action<float> call) => listeners += call;
            internal void Invoke(float value) => listeners?.Invoke(value);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }

    public interface IDragHandler { void OnDrag(PointerEventData eventData); }

    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
}
