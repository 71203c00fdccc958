// Stand-in for Unity's UnityEngine.Events and the uGUI controls (UnityEngine.UI): controls keep their state and
// raise their events; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// An instantiated copy keeps the listeners that are methods of objects inside the copied hierarchy, bound to
    /// their copies (what an editor-wired listener does); other listeners stay with the original.
    /// </summary>
    public abstract class UnityEventBase : IInstantiateCopy
    {
        public abstract void RemoveAllListeners();
        internal abstract IEnumerable<Delegate> Calls { get; }
        internal abstract void AddCall(Delegate call);

        /// <summary>
        /// In Unity, listeners added with AddListener are never carried into an instantiated copy,
        /// only those set in the editor; this stub also carries any added listener whose target
        /// maps into the copy.
        /// </summary>
        public object CopyForInstantiate(Func<Object, Object> remap)
        {
            UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (Delegate call in Calls) {
                Object target = call.Target as Object;
                Object mapped = target != null ? remap(target) : null;
                if (mapped != null) copy.AddCall(Delegate.CreateDelegate(call.GetType(), mapped, call.Method));
            }
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> m_Calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { m_Calls.Add(call); }
        public void RemoveListener(UnityAction call) { m_Calls.Remove(call); }
        public override void RemoveAllListeners() { m_Calls.Clear(); }
        public void Invoke() { foreach (UnityAction c in m_Calls.ToArray()) c(); }
        internal override IEnumerable<Delegate> Calls { get { return m_Calls; } }
        internal override void AddCall(Delegate call) { m_Calls.Add((UnityAction)call); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { m_Calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { m_Calls.Remove(call); }
        public override void RemoveAllListeners() { m_Calls.Clear(); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in m_Calls.ToArray()) c(arg0); }
        internal override IEnumerable<Delegate> Calls { get { return m_Calls; } }
        internal override void AddCall(Delegate call) { m_Calls.Add((UnityAction<T0>)call); }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }

        /// <summary>UI components require a RectTransform; the plain Transform is replaced on first use.</summary>
        internal RectTransform rectTransformRequired
        {
            get { return transform as RectTransform ?? gameObject.AddComponent<RectTransform>(); }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public Material material;
        public RectTransform rectTransform { get { return rectTransformRequired; } }
        public virtual Texture mainTexture { get { return null; } }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
        public TextAnchor alignment;
        public bool supportRichText = true;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;

        // No font metrics here: a character is taken as 0.6 em wide and a line as 1.15 em high.
        public float preferredWidth
        {
            get { return string.IsNullOrEmpty(text) ? 0f : text.Split('\n').Max(l => l.Length) * fontSize * 0.6f; }
        }
        public float preferredHeight
        {
            get { return (string.IsNullOrEmpty(text) ? 1 : text.Split('\n').Length) * fontSize * 1.15f; }
        }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        public Sprite sprite;
        public Type type;
        public FillMethod fillMethod = FillMethod.Radial360;
        float m_FillAmount = 1f;

        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
        public override Texture mainTexture { get { return sprite != null ? sprite.texture : null; } }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;

        public override Texture mainTexture { get { return texture; } }
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;
        public float colorMultiplier;
        public float fadeDuration;

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f),
                    selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f,
                };
            }
        }
    }

    [Serializable]
    public struct SpriteState
    {
        public Sprite highlightedSprite;
        public Sprite pressedSprite;
        public Sprite selectedSprite;
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        public bool interactable = true;
        public Graphic targetGraphic;
        public Transition transition = Transition.ColorTint;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        public SpriteState spriteState;

        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }

        /// <summary>
        /// Here this also needs the component active and enabled and ignores canvas groups, unlike
        /// Unity, where it checks only the interactable flag and whether the enclosing CanvasGroups
        /// allow interaction.
        /// </summary>
        public bool IsInteractable() { return interactable && isActiveAndEnabled; }

        public virtual void Select() { EventSystem.current.SetSelectedGameObject(gameObject); }
        internal virtual void OnDeselectInternal() { }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>What a pointer click does: raises onClick when the button can be used.</summary>
        public void Press()
        {
            if (IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        public Graphic graphic;
        bool m_IsOn;

        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }
        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (notify) onValueChanged.Invoke(value);
        }
    }

    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        public SliderEvent onValueChanged = new SliderEvent();
        public Direction direction;
        public RectTransform handleRect;
        public float minValue = 0f;
        public float maxValue = 1f;
        public bool wholeNumbers;
        float m_Value;

        public float value { get { return m_Value; } set { Set(value, true); } }
        public float normalizedValue
        {
            get { return Mathf.Approximately(minValue, maxValue) ? 0f : Mathf.InverseLerp(minValue, maxValue, value); }
            set { this.value = Mathf.Lerp(minValue, maxValue, value); }
        }
        public void SetValueWithoutNotify(float input) { Set(input, false); }
        void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, Mathf.Min(minValue, maxValue), Mathf.Max(minValue, maxValue));
            if (wholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        [Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        public ScrollEvent onValueChanged = new ScrollEvent();
        public Direction direction;
        public RectTransform handleRect;
        float m_Value;
        float m_Size = 0.2f;

        public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
        public float value { get { return m_Value; } set { Set(value, true); } }
        public void SetValueWithoutNotify(float input) { Set(input, false); }
        void Set(float input, bool notify)
        {
            float v = Mathf.Clamp01(input);
            if (m_Value == v) return;
            m_Value = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    /// <summary>Scrolls its content inside the viewport; the normalized positions move the content for real.</summary>
    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        public Scrollbar horizontalScrollbar;
        public Scrollbar verticalScrollbar;

        RectTransform viewRect { get { return viewport != null ? viewport : rectTransformRequired; } }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
        }
        public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalized(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(value, 1); } }

        // The content's lower edge against the viewport's, in the viewport's space (content taken as its child).
        float ContentMin(int axis) { return content.localPosition[axis] + content.rect.min[axis]; }

        float GetNormalized(int axis)
        {
            if (content == null) return 0f;
            float viewMin = viewRect.rect.min[axis];
            float hidden = content.rect.size[axis] - viewRect.rect.size[axis];
            if (hidden <= 0f) return viewMin > ContentMin(axis) ? 1f : 0f;
            return (viewMin - ContentMin(axis)) / hidden;
        }

        void SetNormalized(float value, int axis)
        {
            if (content == null) return;
            float hidden = content.rect.size[axis] - viewRect.rect.size[axis];
            float target = viewRect.rect.min[axis] - value * hidden;
            Vector3 p = content.localPosition;
            p[axis] += target - ContentMin(axis);
            content.localPosition = p;
            Scrollbar bar = axis == 0 ? horizontalScrollbar : verticalScrollbar;
            if (bar != null) bar.SetValueWithoutNotify(value);
            onValueChanged.Invoke(normalizedPosition);
        }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SubmitEvent onSubmit = new SubmitEvent();
        public int characterLimit;
        public Text textComponent;
        public Graphic placeholder;
        public LineType lineType;
        public CharacterValidation characterValidation;
        public bool readOnly;
        ContentType m_ContentType;
        bool m_Focused;
        string m_Text = "";

        public string text { get { return m_Text; } set { Set(value, true); } }
        public void SetTextWithoutNotify(string input) { Set(input, false); }

        /// <summary>Setting the content type sets the validation that goes with it, as Unity does.</summary>
        public ContentType contentType
        {
            get { return m_ContentType; }
            set
            {
                m_ContentType = value;
                switch (value)
                {
                    case ContentType.IntegerNumber: case ContentType.Pin: characterValidation = CharacterValidation.Integer; break;
                    case ContentType.DecimalNumber: characterValidation = CharacterValidation.Decimal; break;
                    case ContentType.Alphanumeric: characterValidation = CharacterValidation.Alphanumeric; break;
                    case ContentType.Name: characterValidation = CharacterValidation.Name; break;
                    case ContentType.EmailAddress: characterValidation = CharacterValidation.EmailAddress; break;
                    case ContentType.Custom: break;
                    default: characterValidation = CharacterValidation.None; break;
                }
            }
        }

        public bool isFocused { get { return m_Focused; } }
        public float preferredWidth { get { return textComponent != null ? textComponent.preferredWidth : 0f; } }
        public float preferredHeight { get { return textComponent != null ? textComponent.preferredHeight : 0f; } }

        void Set(string input, bool notify)
        {
            input = Validate(input ?? "");
            if (characterLimit > 0 && input.Length > characterLimit) input = input.Substring(0, characterLimit);
            if (m_Text == input) return;
            m_Text = input;
            if (textComponent != null) textComponent.text = input;
            if (notify) onValueChanged.Invoke(input);
        }

        // The label shows the field's text, as the control's own label update does each frame.
        void LateUpdate()
        {
            if (textComponent != null) textComponent.text = m_Text;
        }

        string Validate(string input)
        {
            if (lineType == LineType.SingleLine) input = input.Replace("\n", "").Replace("\r", "");
            switch (characterValidation)
            {
                case CharacterValidation.Integer:
                    return new string(input.Where((c, i) => char.IsDigit(c) || (c == '-' && i == 0)).ToArray());
                case CharacterValidation.Decimal:
                    string d = new string(input.Where((c, i) => char.IsDigit(c) || c == '.' || c == ',' || (c == '-' && i == 0)).ToArray());
                    int dot = d.IndexOfAny(new[] { '.', ',' });
                    return dot < 0 ? d : d.Substring(0, dot + 1) + d.Substring(dot + 1).Replace(".", "").Replace(",", "");
                case CharacterValidation.Alphanumeric:
                    return new string(input.Where(c => c < 128 && char.IsLetterOrDigit(c)).ToArray());
                // Name and EmailAddress validation let every character through in this stub,
                // unlike Unity, which filters characters for both and, for Name, also capitalizes
                // the first letter of each word.
                default:
                    return input;
            }
        }

        public void ActivateInputField()
        {
            if (IsInteractable()) m_Focused = true;
        }

        /// <summary>Losing focus ends the edit: onEndEdit fires with the current text.</summary>
        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            onEndEdit.Invoke(m_Text);
        }

        public void ForceLabelUpdate() { if (textComponent != null) textComponent.text = m_Text; }
        public override void Select() { base.Select(); ActivateInputField(); }
        internal override void OnDeselectInternal() { DeactivateInputField(); }

        /// <summary>What typing a line and pressing Enter does: the text changes, then the edit ends and submits.</summary>
        public void Submit(string input)
        {
            if (readOnly || !IsInteractable()) return;
            m_Focused = false;
            text = input;
            onEndEdit.Invoke(m_Text);
            onSubmit.Invoke(m_Text);
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public Sprite image;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        public DropdownEvent onValueChanged = new DropdownEvent();
        public List<OptionData> options = new List<OptionData>();
        public Text captionText;
        int m_Value;

        public int value { get { return m_Value; } set { Set(value, true); } }
        public void SetValueWithoutNotify(int input) { Set(input, false); }
        void Set(int input, bool notify)
        {
            int v = options.Count == 0 ? 0 : Mathf.Clamp(input, 0, options.Count - 1);
            if (m_Value == v) return;
            m_Value = v;
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(v);
        }
        public void AddOptions(List<OptionData> list) { options.AddRange(list); RefreshShownValue(); }
        public void AddOptions(List<string> list) { foreach (string s in list) options.Add(new OptionData(s)); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }
        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = options.Count > 0 && m_Value < options.Count ? options[m_Value].text : "";
        }
    }
}

// Named by `using` lines in the game's files; nothing of them is used.
namespace UnityEngine.UIElements
{
    public class VisualElement { }
}

namespace UnityEngine.TextCore
{
    public struct FaceInfo { }
}
