/*
 * Drives an in-world screen that shows an options menu, a video from a VideoPlayer or a live
 * camera, or black. It does this by sliding the matching child screen to visibleDepth and the
 * others to hiddenDepth on local Z. Every enabled instance registers in a static list used by the
 * nearest-display lookups. The main camera entering or leaving the trigger turns the video or
 * camera on or off, and prevDisplay remembers one earlier mode to restore when a screen is turned
 * off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

namespace AlriVex
{
	public class WorldDisplay : MonoBehaviour
	{
		public enum DisplayMode { optionsMenu, video, black }
		DisplayMode currentDisplay, prevDisplay;
		static List<WorldDisplay> displays = new List<WorldDisplay>();
		static float optionsDistance = 6;

		public enum VideoMode { camera, videoPlayer, stopped }
		[Header("Add trigger to gameobject inorder to play/stop video")]
		public VideoMode videoMode = VideoMode.videoPlayer;
		public Transform cameraPosition;
		public Transform videoScreen;
		public Camera cam;
		private VideoPlayer vp;

		public Transform optionsScreen;
		public Transform blackScreen;

		public float visibleDepth = 0.1f;
		public float hiddenDepth = 1;
		public float nearClippingPlane = 0.2f;
		
		public static WorldDisplay GetClosestDisplay( Vector3 pos )
		{
			int   index = -1;
			float dist  = 0;

			for (int i = 0; i < displays.Count; i++)
			{
				float currDist = Vector3.Distance( pos, displays[i].transform.position );
				
				// Candidates are displays with a larger world z than pos, or within
				// optionsDistance of it. With pos at z 0, a display at z -10 and 10 units away is
				// skipped, while one at z -2 and 3 units away counts. Returns null when none
				// qualify.
				if (displays[i].transform.position.z > pos.z || currDist < optionsDistance)
				{
					if (index == -1 || currDist < dist)
					{
						index = i;
						dist = currDist;
					}
				}
			}

			if (index == -1)
				return null;

			return displays[index];
		}

		public static WorldDisplay GetClosestDisplay3D( Vector3 pos )
		{
			int index = -1;
			float dist = 0;

			for (int i = 0; i < displays.Count; i++)
			{
				// Plain nearest display in 3D; returns null only when no display is enabled.
				float currDist = Vector3.Distance( pos, displays[i].transform.position );
				if (index == -1 || currDist < dist)
				{
					index = i;
					dist = currDist;
				}
			}

			if (index == -1)
				return null;

			return displays[index];
		}

		void Start()
		{
			if (videoMode == VideoMode.videoPlayer && videoScreen)
			{
				vp = videoScreen.GetComponent<VideoPlayer>();
				if (vp == null)
					Debug.LogWarning("No video player on the video screen transform!");
			}

			currentDisplay = DisplayMode.black;
			UpdateDisplayState();
		}

		void OnEnable()
		{
			if (!displays.Contains( this ))
			displays.Add( this );
		}

		void OnDisable()
		{
			if (displays.Contains( this ))
			displays.Remove( this );
		}

		/// <summary>
		/// Each screen goes to visibleDepth when shown and hiddenDepth otherwise. Black also shows
		/// when the mode is video but videoMode is stopped.
		/// </summary>
		public void UpdateDisplayState()
		{
			//Options Screen
			if (optionsScreen)
			optionsScreen.localPosition = new Vector3( optionsScreen.localPosition.x,
				                              optionsScreen.localPosition.y,
				                              currentDisplay == DisplayMode.optionsMenu ? visibleDepth : hiddenDepth );

			//Video Screen
			if (videoScreen)
			videoScreen.localPosition = new Vector3( videoScreen.localPosition.x,
				                              videoScreen.localPosition.y,
				                              ( currentDisplay == DisplayMode.video ) && ( videoMode != VideoMode.stopped ) ? visibleDepth : hiddenDepth );

			
			//Black Screen
			blackScreen.localPosition = new Vector3( blackScreen.localPosition.x,
				                              blackScreen.localPosition.y,
				                              ( currentDisplay == DisplayMode.black ) || ( currentDisplay == DisplayMode.video && videoMode == VideoMode.stopped ) ? visibleDepth : hiddenDepth );
		}
		
		public void DisplayOptionsScreen( bool value )
		{
			if (!optionsScreen)
				return;

			if (value)
			{
				// prevDisplay holds a single mode, so each call with true overwrites what a later
				// call with false restores.
				prevDisplay = currentDisplay;
				currentDisplay = DisplayMode.optionsMenu;
			}
			else
				currentDisplay = prevDisplay;
			
			UpdateDisplayState();
		}

		public void DisplayVideoScreen( bool value )
		{
			if (videoMode != VideoMode.videoPlayer || vp == null)
				return;

			if (value)
			{
				prevDisplay = currentDisplay;
				currentDisplay = DisplayMode.video;
				vp.Play();
			}
			else
			{
				currentDisplay = prevDisplay;
				vp.Stop();
			}

			UpdateDisplayState();
		}

		public void DisplayCameraScreen( bool value )
		{
			if (videoMode != VideoMode.camera || !cam)
				return;

			if (value)
			{
				prevDisplay = currentDisplay;
				currentDisplay = DisplayMode.video;
			}
			else
				currentDisplay = prevDisplay;

			// The camera renders only while its screen is on.
			cam.enabled = value;
			UpdateDisplayState();
		}

		public void SetVideoClip( VideoClip clip )
		{
			// Plays the new clip at once, whatever mode the screen is in.
			if(vp)
			{
				vp.clip = clip;
				vp.Play();
			}
			else
				Debug.LogWarning("No video player on screen transform!");
		}

		void OnTriggerEnter(Collider other)
		{
			// Entry is ignored while the game is in the options menu. Exit is not, so leaving
			// still turns the screen off.
			if (other.tag == "MainCamera" && GameManager.GetGameState() != GameState.optionsMenu)
			{
				if( videoMode == VideoMode.videoPlayer )
				    DisplayVideoScreen( true );
				else if ( videoMode == VideoMode.camera )
				    DisplayCameraScreen( true );
			}
		}
		
		void OnTriggerExit(Collider other)
		{
			if (other.tag == "MainCamera")
			{
				if( videoMode == VideoMode.videoPlayer )
					DisplayVideoScreen( false );
				else if ( videoMode == VideoMode.camera )
					DisplayCameraScreen( false );
			}
		}
    }
}
