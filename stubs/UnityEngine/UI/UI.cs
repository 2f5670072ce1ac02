// Stand-in for the Unity UI package (com.unity.ugui): UnityEngine.UI. Not Unity's code.
// Keeps values and calls listeners; draws nothing.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Widgets raise their UnityEvents from setters; Toggle.isOn fires only on a change, while
    /// Dropdown.value skips an equal value or an empty option list, then clamps and fires; with
    /// three options, setting 7 stores and sends 2.
    /// </summary>
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField]
        private Color m_Color = Color.white;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public class Image : Graphic
    {
        [SerializeField]
        private Sprite m_Sprite;
        [SerializeField]
        private float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    public class Text : Graphic
    {
        [SerializeField]
        private string m_Text = string.Empty;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
    }

    // Submitted while active (the event system sends only to active buttons), it invokes onClick.
    public class Button : MonoBehaviour, ISubmitHandler
    {
        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField]
        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        /// <summary>
        /// This stub invokes onClick whether or not the button is interactable; Unity ignores
        /// submits to a non-interactable button.
        /// </summary>
        public void OnSubmit(BaseEventData eventData) { m_OnClick.Invoke(); }
    }

    public class Toggle : MonoBehaviour
    {
        [System.Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField]
        private bool m_IsOn;

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                    return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Dropdown : MonoBehaviour
    {
        [System.Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField]
        private DropdownEvent m_OnValueChanged = new DropdownEvent();
        [SerializeField]
        private int m_Value;
        private readonly List<string> options = new List<string>();

        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || options.Count == 0)
                    return;
                m_Value = Mathf.Clamp(value, 0, options.Count - 1);
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void AddOptions(List<string> options)
        {
            this.options.AddRange(options);
        }
    }

    public class InputField : MonoBehaviour
    {
        [System.Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField]
        private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField]
        private string m_Text = string.Empty;
        [SerializeField]
        private int m_CharacterLimit;

        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Mathf.Max(0, value); } }

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? string.Empty;
                if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit)
                    value = value.Substring(0, m_CharacterLimit);
                m_Text = value;
            }
        }

        public void MoveTextEnd(bool shift) { }
        public void OnPointerClick(PointerEventData eventData) { }
    }
}
