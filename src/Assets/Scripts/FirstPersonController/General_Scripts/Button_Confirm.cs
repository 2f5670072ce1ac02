/*
 * Shows a confirmation panel when this object receives a submit, and moves selection onto
 * noButton. ResponedYes and ResponedNo both hide the panel and return selection to this object;
 * ResponedYes also invokes the call event. Selecting this object shows the optional help text and
 * plays a select sound, and deselecting hides the text. Awake hides the panel at start.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace AlriVex
{
    public class Button_Confirm : MonoBehaviour, ISubmitHandler, ISelectHandler, IDeselectHandler
    {
        public CanvasGroup group;
        public Button yesButton;
        public Button noButton;

        public EventSystem eventSystem;
        public UnityEvent call;

        public Text helpText;

        public void Awake()
        {
            // This only logs; later calls that use eventSystem still throw a
            // NullReferenceException if it stays unassigned.
            if (eventSystem == null) {
                Debug.LogError("No event system assigned " + name);
            }
            SetGroup(false);
        }

        public void SetGroup(bool value)
        {
            // A hidden panel has alpha 0 and is not interactable.
            group.interactable = value;
            group.alpha = value ? 1 : 0;
        }
        public void OnSubmit(BaseEventData eventData)
        {
            SetGroup(true);
            // Selection starts on noButton rather than yesButton.
            eventSystem.SetSelectedGameObject(noButton.gameObject);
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

        public void ResponedYes()
        {
            SetGroup(false);
            // Selection returns to the object that opened the panel, so navigation resumes from
            // there.
            eventSystem.SetSelectedGameObject(gameObject);
            if (call != null)
                call.Invoke();
        }

        public void ResponedNo()
        {
            SetGroup(false);
            eventSystem.SetSelectedGameObject(gameObject);
        }
    }
}
