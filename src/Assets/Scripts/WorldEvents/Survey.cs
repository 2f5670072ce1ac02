/*
 * Shows a survey popup once when the main camera enters this trigger, optionally after delay
 * seconds. While the popup is open, the cursor switches to the OS default and input is disabled.
 * OpenSurveyInBrowser is handed to PopupUI.GetSurveyResponse; it opens surveyURL when one is set
 * and restores the saved cursor mode and input.
 */
using System.Collections;
using UnityEngine;

namespace AlriVex
{
	public class Survey : MonoBehaviour 
	{
        [ReadOnly]
		public bool hasRan;
		public string surveyURL;
        public Cursor3D.CursorMode previousCursorMode;
        public int delay = 0;

        public void Awake()
        {
            // The object starts inactive, so its trigger only reacts after something else
            // activates it.
            gameObject.SetActive(false);
        }

        public void OpenSurveyInBrowser()
        {
            if (!string.IsNullOrEmpty(surveyURL))
                Application.OpenURL(surveyURL);

            Cursor3D.instance.SetMode(previousCursorMode);
            InputManager.InputDisabled = false;
            Debug.Log("SURVVEY");
        }

        public void OpenSurveyWindow()
        {
            // hasRan limits each instance to one popup, even if several delayed coroutines finish.
            if (!hasRan)
            {
                PopupUI.GetSurveyResponse(OpenSurveyInBrowser);
                previousCursorMode = Cursor3D.instance.mode;
                Cursor3D.instance.SetMode(Cursor3D.CursorMode.OSDefault);
                InputManager.InputDisabled = true;
                hasRan = true;
            }
        }

        IEnumerator DelaySurvey()
        {
            yield return new WaitForSeconds(delay);
            OpenSurveyWindow();
        }

        public void OnTriggerEnter(Collider other)
        {
            if (other.tag == "MainCamera")
            {
                if (delay > 0)
                    StartCoroutine(DelaySurvey());
                else
                    OpenSurveyWindow();
            }
        }
    }
}
