/*
 * Plays the Options_Select audio event each time this object gains selection, and does nothing on
 * deselection. The group field holds a Button_Group reference.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace AlriVex
{
    public class Button_Single : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        public Button_Group group;

        public void OnSelect(BaseEventData eventData)
        {
            ContentManager_Audio.SetEvent("Options_Select", true);
        }

        public void OnDeselect(BaseEventData eventData)
        {

        }
    }
}
