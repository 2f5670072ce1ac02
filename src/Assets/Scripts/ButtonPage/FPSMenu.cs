/*
 * Shows a frames-per-second readout and raises an FPSDrop event on low readings. Update sums
 * per-frame rates and counts frames. The FPSUpdate coroutine, started in Start, averages those
 * every frequency seconds, displays the result and resets both. Static ShowFPS works through the
 * instance set in Awake.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace AlriVex
{
	public class FPSMenu : MonoBehaviour {

		public Text FPSText;

		[Header("FPS Counter")]
		public float frequency = 0.5F;
		public int nbDecimal = 1;

		string sFPS = string.Empty;
		public int alertFPSBelow = 30;
		float sessionFPSLow = 60;

		bool showFPS;
		float accum = 0; // FPS accumulated over the interval
		int frames = 0; // Frames drawn over the interval

		float fFPS;

		public float FPS
		{
			get
			{
				return fFPS;
			}
		}

		static FPSMenu instance;

		[ConsoleCommand("ShowFPS")]
		static public void ShowFPS( bool value )
		{
			instance.showFPS = value;
			instance.FPSText.enabled = value;
		}

		bool recordFPSAverage;
		float averageFPS;
		public int recordFPSStartTime;
		public int accumF = 0; // Frames drawn over the interval

		public void StartRecordingAverageFPS()
		{
			recordFPSAverage = true;
			accumF = 0;
			recordFPSStartTime = (int)Time.time;
		}
		public int StopRecordingAverageFPS()
		{
			recordFPSAverage = false;
			return accumF / Mathf.Max(1, (int)Time.time - recordFPSStartTime);
		}
		void Awake()
		{
			instance = this;
			ShowFPS (false);
		}
		void Start()
		{
			StartCoroutine (FPSUpdate ());
			GraphicsManager.SetShowFPS (false);
		}
		void Update()
		{
			// Each frame adds its own rate. For example, deltaTime 0.02 at timeScale 1 adds 50,
			// and 25 such frames average to 50.
			accum += Time.timeScale / Time.deltaTime;
			++frames;

			if( recordFPSAverage )
			{
				accumF++;
			}
		}

		IEnumerator FPSUpdate()
		{
			while(true)
			{
				float fps = accum / frames;

				fFPS = fps;

				sFPS = fps.ToString("f"+Mathf.Clamp(nbDecimal, 0, 10));

				accum = 0.0F;
				frames = 0;

				FPSText.text = sFPS;

				// Fires only when a reading below alertFPSBelow is also a new session low, so the
				// same low rate raises it once.
				if (fFPS < alertFPSBelow && fFPS < sessionFPSLow) 
				{
					EventManager.TriggerEvent (Events.FPSDrop);

					sessionFPSLow = fFPS;
				}

				yield return new WaitForSeconds(frequency);
			}
		}

	}
}
