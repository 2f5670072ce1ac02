/*
 * Drives one labelled integer field for a PropInspector. Setup fills the field and hooks
 * end-of-edit. Every change, whether typed or stepped by the buttons, passes through
 * SetAndClampValue, which keeps the value in [min, max], records this row's index on the
 * inspector, then reports the value to the callback.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlriVex
{
    /// <summary>
    /// MonoBehaviour that controls a group of UI items that contains an InputField for a int
    /// </summary>
    public class InputInt : MonoBehaviour
    {
        public InputField inputField;

        public Text label;

        private EditorPedUI.Callback_Int callback;

        private int min, max;

        private int index;

        private PropInspector inspector;

        /// <summary>
        /// Must run before any edit, step or end-of-edit event, since those use the stored range,
        /// inspector and callback.
        /// </summary>
        public void Setup(PropInspector inspector, int index, string label, int value, int min, int max, EditorPedUI.Callback_Int callback)
        {
            inputField.text = "" + value;
            inputField.onEndEdit.AddListener(OnValueChanged);
            this.label.text = label;

            this.min = min;
            this.max = max;

            this.index = index;
            this.inspector = inspector;

            this.callback = callback;
        }

        /// <summary>
        /// Steps up by one from the field's current text; with max 10 and text 10, the result 11
        /// clamps back to 10.
        /// </summary>
        public void IncreaseValue()
        {
            int val = int.Parse(inputField.text);
            val++;
            SetAndClampValue(val);
        }

        public void DecreaseValue()
        {
            int val = int.Parse(inputField.text);
            val--;
            SetAndClampValue(val);
        }

        private void OnValueChanged(string value)
        {
            // An empty or unreadable field counts as 0, then clamped
            int val;
            int.TryParse(value, out val);
            SetAndClampValue(val);
        }

        private void SetAndClampValue(int value)
        {
            value = Mathf.Clamp(value, min, max);

            string text = "" + value;
            // Rewrites the text only when clamping or formatting changed it, e.g. a typed 15 with
            // max 10 becomes 10, and 007 becomes 7.
            if (inputField.text != text)
            {
                inputField.text = text;
            }

            // The index is set before the callback runs, so the callback can read from the
            // inspector which row changed.
            inspector.SetIndex(index);
            callback(value);
        }
    }
}
