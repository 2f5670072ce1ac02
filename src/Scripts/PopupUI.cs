/*
 * A single UI component whose static methods show or hide the survey and demo panels by setting
 * each CanvasGroup's interactable, blocksRaycasts and alpha together. Every static call goes
 * through instance, which Awake sets. The survey prompt stores a callback, and TakeSurvey invokes
 * it and then closes the prompt.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlriVex
{
	public class PopupUI : MonoBehaviour
	{
		public delegate void ResponseCallback();

		public static PopupUI instance;

		public bool surveyMenuOpen;
		public bool demoMenuOpen;

		public CanvasGroup surveyCanvasGroup;
		public CanvasGroup demoCanvasGroup;

		public CanvasGroup demoResetCanvasGroup;
		public Image demoResetRect;

		public CanvasGroup demoTimeoutGroup;
		public Text resetDemoTimeout;

		public ResponseCallback response;

		public void Awake()
		{
			instance = this;
			SetSurveyMenu(false);
		}

		public void TakeSurvey()
		{
			// response must have been set by GetSurveyResponse before this runs.
			response();
			SetSurveyMenu(false);
		}
		
		public static void GetSurveyResponse(ResponseCallback callback)
		{
			if (instance == null)
				return;

			// While the survey is already open a new request is ignored, so the first callback is
			// kept.
			if (instance.surveyMenuOpen)
				return;

			instance.response = callback;
			SetSurveyMenu(true);
		}

		public static void SetSurveyMenu(bool value)
		{
			instance.surveyMenuOpen = value;
			instance.surveyCanvasGroup.interactable = value;
			instance.surveyCanvasGroup.blocksRaycasts = value;
			instance.surveyCanvasGroup.alpha = value ? 1 : 0;
		}

		public static void SetDemoMenu(bool value)
		{
			instance.demoCanvasGroup.interactable = value;
			instance.demoCanvasGroup.blocksRaycasts = value;
			instance.demoCanvasGroup.alpha = value ? 1 : 0;
		}

		public static void SetDemoResetMenu(bool value)
		{
			instance.demoResetCanvasGroup.interactable = value;
			instance.demoResetCanvasGroup.blocksRaycasts = value;
			instance.demoResetCanvasGroup.alpha = value ? 1 : 0;
		}

		public static void SetDemoTimeout(bool value)
		{
			instance.demoTimeoutGroup.interactable = value;
			instance.demoTimeoutGroup.blocksRaycasts = value;
			instance.demoTimeoutGroup.alpha = value ? 1 : 0;
		}

		public static void SetDemoResetProgress(float p)
		{
			// Sets the Image's fill amount; p is used as given.
			instance.demoResetRect.fillAmount = p;
		}

		/// <summary>
		/// Writes the whole-number countdown text; the bool overload of the same name shows or
		/// hides its panel.
		/// </summary>
		public static void SetDemoTimeout(int t)
		{
			instance.resetDemoTimeout.text = t.ToString();
		}
	}
}
