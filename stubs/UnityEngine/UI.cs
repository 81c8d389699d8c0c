// Stand-in for Unity's UI (UnityEngine.UI, TextMeshPro, events, pointer handlers): only what the
// scripts call, with Unity's rule that a value change fires its event only when the value changes.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() { foreach (var call in calls.ToList()) call(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0) { foreach (var call in calls.ToList()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Button : Behaviour
    {
        public bool interactable { get; set; } = true;
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    /// <summary>One toggle of the group is on; as in Unity, turning it off alone does nothing.</summary>
    public class ToggleGroup : Behaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();
    }

    public class Toggle : Behaviour
    {
        bool isOn_;
        ToggleGroup group_;
        public UnityEvent<bool> onValueChanged { get; } = new UnityEvent<bool>();

        public ToggleGroup group
        {
            get => group_;
            set { group_?.toggles.Remove(this); group_ = value; value?.toggles.Add(this); }
        }

        public bool isOn
        {
            get => isOn_;
            set
            {
                if (isOn_ == value) return;
                // Turning off the only toggle that is on in its group is always refused in this
                // stub, unlike Unity, which allows it when the group's allowSwitchOff is set, an
                // option this stub's ToggleGroup does not have.
                if (!value && group_ != null && !group_.toggles.Any(t => t != this && t.isOn)) return;
                isOn_ = value;
                if (value && group_ != null)
                    foreach (var other in group_.toggles.Where(t => t != this)) other.isOn = false;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Behaviour
    {
        float value_;
        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

        public float value
        {
            get => value_;
            set
            {
                // The value is always clamped to a fixed range of 0 to 1 in this stub, unlike
                // Unity, which clamps to the slider's minValue and maxValue (0 and 1 by default).
                value = value < 0 ? 0 : value > 1 ? 1 : value;
                if (value_ == value) return;
                value_ = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
        public void SetText(string sourceText) => text = sourceText;
        /// <summary>Height the text needs: 24 units a line in this stand-in.</summary>
        public float preferredHeight => text.Split('\n').Length * 24f;
    }

    public class TMP_InputField : Behaviour
    {
        string text_ = "";
        public TMP_Text textComponent { get; set; }
        public UnityEvent<string> onValueChanged { get; } = new UnityEvent<string>();

        public string text
        {
            get => text_;
            set
            {
                value = value ?? "";
                if (text_ == value) return;
                text_ = value;
                if (textComponent != null) textComponent.text = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class TMP_Dropdown : Behaviour
    {
        public class OptionData
        {
            public string text { get; set; }
            public OptionData(string text) { this.text = text; }
        }

        public List<OptionData> options { get; } = new List<OptionData>();
        public TMP_Text captionText { get; set; }
    }
}
