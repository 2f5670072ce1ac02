/*
 * Shows a list of buttons, one per string, inside a CanvasGroup that ToggleGroup flips and
 * EnableGroup sets directly. PopulateList replaces any buttons and callback from an earlier call.
 * A click on a button hands that button's own string to the stored callback through
 * OnClick(string).
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace AlriVex
{
    public class ScrollList : MonoBehaviour
    {
        public CanvasGroup group;

        [SerializeField]
        private GameObject buttonTemplate;

        private List<Button> buttons;
        private EditorPedUI.Callback_String onClickCallback;

        public void ToggleGroup()
        {
            // An alpha of 1 goes to 0 and any other alpha goes to 1, while raycasts and
            // interactability are inverted separately, so all three stay matched only if they
            // start in step.
            group.alpha = group.alpha == 1 ? 0 : 1;
            group.blocksRaycasts = !group.blocksRaycasts;
            group.interactable = !group.interactable;
        }

        public void EnableGroup(bool value)
        {
            group.alpha = value ? 1 : 0;
            group.blocksRaycasts = value;
            group.interactable = value;
        }

        public void PopulateList(List<string> list, EditorPedUI.Callback_String callback)
        {
            // Null only before the first call; later calls destroy the earlier buttons so the list
            // holds only the new entries.
            if (buttons != null)
            {
                for (int i = 0; i < buttons.Count; i++)
                {
                    Destroy(buttons[i].gameObject);
                }
            }


            buttons = new List<Button>(list.Count);

            this.onClickCallback = callback;

            for (int i = 0; i < list.Count; i++)
            {
                GameObject go = EditorPedUI.CreateTemplate(buttonTemplate);

                // Copied into a per-iteration local so each delegate keeps its own string;
                // capturing i instead would give every button the loop's final i when clicked.
                string data = list[i];

                Button button = go.GetComponent<Button>();
                button.onClick.AddListener(delegate
                {
                    OnClick(data);
                });

                Text text = go.GetComponentInChildren<Text>();
                text.text = list[i];

                buttons.Add(button);
            }

        }

        public void OnClick(string data)
        {
            onClickCallback(data);
        }

        /// <summary>
        /// Only logs; buttons made by PopulateList call the string overload instead.
        /// </summary>
        public void OnClick(int index)
        {
            Debug.Log("Button clicked " + index);
        }
    }
}
