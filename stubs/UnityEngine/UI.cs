// Stand-in for Unity's UI controls and events (UnityEngine is not rebuilt): only the members that src/ and host/
// call. As in Unity, setting Toggle.isOn or Slider.value fires onValueChanged when the value changes.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T>(T arg);

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() { foreach (var call in calls.ToArray()) call(); }
    }

    public class UnityEvent<T>
    {
        readonly List<UnityAction<T>> calls = new List<UnityAction<T>>();
        public void AddListener(UnityAction<T> call) => calls.Add(call);
        public void Invoke(T arg) { foreach (var call in calls.ToArray()) call(arg); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();

        // a clone has its own listeners
        internal override Component CloneFor(GameObject owner)
        {
            var b = (Button)base.CloneFor(owner);
            b.onClick = new UnityEvent();
            return b;
        }
    }

    public class InputField : Behaviour
    {
        public string text = "";
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();
    }

    public class Toggle : Behaviour
    {
        bool on;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn
        {
            get => on;
            set { if (on != value) { on = value; onValueChanged.Invoke(value); } }
        }
    }

    public class Slider : Behaviour
    {
        float current;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        public float value
        {
            get => current;
            set { if (current != value) { current = value; onValueChanged.Invoke(value); } }
        }
    }

    public class Dropdown : Behaviour
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) => this.text = text;
        }

        int current;
        public List<OptionData> options = new List<OptionData>();
        public Text captionText;

        /// <summary>
        /// In this stub, setting value does not clamp it to the options list and fires no event.
        /// Unity clamps the index and raises onValueChanged.
        /// </summary>
        public int value
        {
            get => current;
            set
            {
                current = value;
                if (captionText != null && value < options.Count) captionText.text = options[value].text;
            }
        }
    }
}
