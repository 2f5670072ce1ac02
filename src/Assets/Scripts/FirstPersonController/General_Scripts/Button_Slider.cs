/*
 * Menu slider driven by UI navigation. Left and right move an integer value by changeAmount within
 * min..max, and submit resets it to min. Each change redraws a text bar and raises changed with
 * the value divided by max.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using System;
using System.Text;
using UnityEngine.Events;

namespace AlriVex
{
    public class Button_Slider : MonoBehaviour, IMoveHandler, ISubmitHandler, ISelectHandler, IDeselectHandler
    {
        [Serializable]
        public class EventFloat : UnityEvent<float> { }

        [SerializeField]
        int value;
        public int changeAmount = 1;
        public int min = 0;
        public int max = 10;

        public char filled = '|';
        public char empty = '-';
        public Text valueText;
        public EventFloat changed;
        public Text helpText;

        StringBuilder sb;

        // Use this for initialization
        public void Start()
        {
            sb = new StringBuilder(max);
            UpdateValueText();
        }

        /// <summary>
        /// Divides by max, not by the range. For example, value 7 with max 10 gives 0.7 even when
        /// min is above 0.
        /// </summary>
        float Value01 { get { return (float)value / max; } }

        /// <summary>
        /// The setter neither clamps nor redraws. Callers use Apply to raise changed and
        /// UpdateValueText to redraw.
        /// </summary>
        public int ValueInt { get { return value; } set { this.value = value; } }

        public void UpdateValueText()
        {
            // Draws value filled marks followed by max - value empty ones. For example, value 3
            // with max 10 gives |||-------.
            sb.Length = 0;
            for (int i = 0; i < value; i++) {
                sb.Append(filled);
            }

            int emptyLeft = max - value;

            for (int i = 0; i < emptyLeft; i++) {
                sb.Append(empty);
            }

            valueText.text = sb.ToString();
        }

        public void OnMove(AxisEventData eventData)
        {
            int prevAmount = value;

            if (eventData.moveDir == MoveDirection.Right) {
                value += changeAmount;
            }
            else if (eventData.moveDir == MoveDirection.Left) {
                value -= changeAmount;
            }
            // Clamped after the move, so a step past a limit stops at that limit.
            value = Mathf.Clamp(value, min, max);

            // Sound, redraw and event happen only when the value really changed.
            if (prevAmount != value) {
                ContentManager_Audio.SetEvent("Options_Select", true);
                UpdateValueText();
                if (changed != null)
                    changed.Invoke(Value01);
            }
        }

        public void OnSelect(BaseEventData eventData)
        {
            if (helpText) {
                helpText.enabled = true;
            }
            ContentManager_Audio.SetEvent("Options_Select", true);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            if (helpText) {
                helpText.enabled = false;
            }
        }

        public void OnSubmit(BaseEventData eventData)
        {
            ContentManager_Audio.SetEvent("Options_Select", true);
            // Submit always sets min and raises changed, even if the value is already at min.
            value = min;
            UpdateValueText();
            if (changed != null)
                changed.Invoke(Value01);
        }

        public void Apply()
        {
            // Raises changed without redrawing the text, as LoadValues does after setting
            // ValueInt.
            if (changed != null)
                changed.Invoke(Value01);
        }
    }
}
