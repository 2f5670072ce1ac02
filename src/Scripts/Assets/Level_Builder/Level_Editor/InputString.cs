/*
 * Each instance drives one text-entry row in an inspector. Setup fills the field, label and
 * character limit and keeps the inspector, row index and callback. When an edit is finished, the
 * row first tells the inspector its index and then passes the new text to the callback.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlriVex
{
    /// <summary>
    /// MonoBehaviour that controls a group of UI items that contains an InputField for a string
    /// </summary>
    public class InputString : MonoBehaviour
    {
        public InputField inputField;

        public Text label;

        private EditorPedUI.Callback_String callback;

        private int index;

        private PropInspector inspector;

        public void Setup(PropInspector inspector, int index, string label, string value, int charLimit, EditorPedUI.Callback_String callback)
        {
            inputField.text = value;
            // onEndEdit fires once when editing finishes, not on every keystroke, so the callback
            // receives only the final text.
            inputField.onEndEdit.AddListener(OnValueChanged);
            inputField.characterLimit = charLimit;
            this.label.text = label;

            this.index = index;
            this.inspector = inspector;

            this.callback = callback;
        }

        private void OnValueChanged(string value)
        {
            // The index is set before the callback runs, so the inspector already points at this
            // row when the callback executes.
            inspector.SetIndex(index);
            callback(value);
        }
    }
}
