/*
 * Acts as a gate scene. Outside demo mode it loads the Master scene immediately. In demo mode it
 * shows the demo objects and plays the video, then loads Master on the first key press after
 * minimumWaitDuration seconds.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

namespace AlriVex
{
	public class Intermediary_SceneChange : MonoBehaviour
	{
		public GameObject demomodeObjects;
		public VideoPlayer videoPlayer;

		public float minimumWaitDuration = 2f;
		float startTime;
		bool hasLoadedMaster = false;

		public void Start ()
		{
			if (ContentManager.IsDemoMode)
			{
				startTime = Time.time;
				demomodeObjects.SetActive(true);
				videoPlayer.Play();
                Debug.Log("Is in demo mode");
			}
			else
			{
                Debug.Log("Is not in demo mode");
                SceneManager.LoadScene("Master");
			}
		}

		public void Update ()
		{
			if (!ContentManager.IsDemoMode)
			{
				return;
			}
			if (Time.time - startTime < minimumWaitDuration)
			{
				return;
			}
			if (!hasLoadedMaster && Input.anyKeyDown)
			{
				videoPlayer.Stop();
				SceneManager.LoadScene("Master");
				// Stops further key presses from loading Master again before the scene switch
				// takes effect.
				hasLoadedMaster = true;
			}
		}
	}
}
