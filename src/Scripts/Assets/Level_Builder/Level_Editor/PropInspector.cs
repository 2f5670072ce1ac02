using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace AlriVex
{
    /*
    * Class that manages a group of UI items that allow the modification of a Prop, as well as a template initialize new UI item
    * 
    * 
    */
    public class PropInspector : MonoBehaviour
    {
        public CanvasGroup group;

        //Templates for the UI items that are being initialized
        public GameObject buttonTemplate, textTemplate, intInputTemplate, stringInputTemplate, dropdownTempate, toggleTemplate;

        public List<GameObject> UIElements = new List<GameObject>();

        public int index;

        /// <summary>
        /// Alpha becomes exactly 0 or 1, so any other starting alpha turns into 1. Raycasts and
        /// interaction are flipped on their own, so they must start in step with alpha.
        /// </summary>
        public void ToggleGroup()
        {
            group.alpha = group.alpha == 1 ? 0 : 1;
            group.blocksRaycasts = !group.blocksRaycasts;
            group.interactable = !group.interactable;
        }

        //Function to clear the elements of UI
        public void Clear()
        {
            // Destroy takes effect at the end of the frame, so these objects still exist for the
            // rest of the current frame.
            for (int i = 0; i < UIElements.Count; i++)
            {
                Destroy(UIElements[i]);
            }
        }

        /// <summary>
        /// Each item calls this before its own callback. A callback can therefore read index to
        /// learn which item fired it.
        /// </summary>
        public void SetIndex(int i)
        {
            index = i;
        }
        //Create a UI item for a Int Input
        public void CreateInt(string label, int value, int min, int max, EditorPedUI.Callback_Int callback)
        {
            // Items created without an index report -1 when used.
            CreateInt(-1, label, value, min, max, callback);
        }

        public void CreateInt(int index, string label, int value, int min, int max, EditorPedUI.Callback_Int callback)
        {
            GameObject go = EditorPedUI.CreateTemplate(intInputTemplate);
            InputInt ii = go.GetComponent<InputInt>();
            ii.Setup(this, index, label, value, min, max, callback);
            // Every item is recorded here so Clear can destroy it later.
            UIElements.Add(go);
        }
        //Create a UI item for a String Input
        public void CreateString(int index, string label, string value, int charLimit, EditorPedUI.Callback_String callback)
        {
            GameObject go = EditorPedUI.CreateTemplate(stringInputTemplate);
            InputString inputString = go.GetComponent<InputString>();
            inputString.Setup(this, index, label, value, charLimit, callback);
            UIElements.Add(go);
        }

        //Create a UI item for a Toggle Button
        public void CreateToggle(string label, bool value, EditorPedUI.Callback_Bool callback)
        {
            CreateToggle(-1, label, value, callback);
        }

        public void CreateToggle(int index, string label, bool value, EditorPedUI.Callback_Bool callback)
        {
            GameObject go = EditorPedUI.CreateTemplate(toggleTemplate);
            Toggle toggle = go.GetComponentInChildren<Toggle>();
            // Set before any listener is added, so the initial state does not fire SetIndex or the
            // callback.
            toggle.isOn = value;
            //When the Toggle button is activated, then this will activate the c# function that was given to the UI item 
            toggle.onValueChanged.AddListener(delegate
            {
                SetIndex(index);
            });
            toggle.onValueChanged.AddListener(callback.Invoke);
            //Sets the name of the Label that is associated with the game object
            Text text = go.GetComponentInChildren<Text>();
            text.text = label;
            UIElements.Add(go);
        }

        //Create a UI item for a Dropdown Box
        public void CreateDropdown(List<string> options, int selected, EditorPedUI.Callback_Int callback)
        {
            CreateDropdown(-1, options, selected, callback);
        }

        public void CreateDropdown(int index, List<string> options, int selected, EditorPedUI.Callback_Int callback)
        {
            GameObject go = EditorPedUI.CreateTemplate(dropdownTempate);
            Dropdown dropdown = go.GetComponentInChildren<Dropdown>();
            dropdown.AddOptions(options);
            // Set after AddOptions so the selected position exists. It is also set before
            // listeners are added, so it does not trigger them.
            dropdown.value = selected;
            //When a different option is selected, then this will activate the c# function that was given to the UI item
            dropdown.onValueChanged.AddListener(delegate
            {
                SetIndex(index);
            });
            dropdown.onValueChanged.AddListener(callback.Invoke);
            UIElements.Add(go);
        }

        //Create a UI item for a Button
        public void CreateButton(string label, EditorPedUI.Callback callback)
        {
            CreateButton(-1, label, callback);
        }

        public void CreateButton(int index, string label, EditorPedUI.Callback callback)
        {
            GameObject go = EditorPedUI.CreateTemplate(buttonTemplate);
            Button button = go.GetComponent<Button>();
            //Once the button is pressed, then this will activate the c# function that was given to the UI item 
            button.onClick.AddListener(delegate
            {
                SetIndex(index);
            });
            button.onClick.AddListener(delegate
            {
                callback();
            });
            //Sets the name of the Label that is associated with the game object
            Text text = go.GetComponentInChildren<Text>();
            text.text = label;
            UIElements.Add(go.gameObject);
        }

        //Create a UI item for a Text
        public Text CreateText(string label)
        {
            GameObject go = EditorPedUI.CreateTemplate(textTemplate);
            Text text = go.GetComponentInChildren<Text>();
            text.text = label;
            UIElements.Add(go.gameObject);
            return text;
        }
    }
}
