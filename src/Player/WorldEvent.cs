/*
 * Holds one configurable world action: evnt picks the action and Function switches on it, passing
 * the matching argument fields to a static helper. Which fields matter depends on the kind. _float
 * drives ambient intensity and the clipping plane, and _color drives ambient colour. _trans serves
 * the GameObject toggles and the camera helpers, _worldDisplay and _videoClip serve the video
 * kinds, _anim serves animate, and _vector3 serves the offsets and aperture. The helpers are
 * static, so other code can call them without a WorldEvent instance.
 */
using UnityEngine;
using System;
using UnityEngine.Video;

namespace AlriVex {
	/// <summary>
	/// Serializable lets Unity save and edit these public fields when a WorldEvent is a field of a
	/// component.
	/// </summary>
	[Serializable]
	public class WorldEvent {

		public DetectionMode detectionMode;
		/// <summary>
		/// Selects which branch of Function runs, and so which of the argument fields below it
		/// reads.
		/// </summary>
		public eventType evnt;
		public Vector3 _vector3;
		public float _float;
		public WorldDisplay _worldDisplay;
		public VideoClip _videoClip;
		public Color _color;
		public Transform _trans;
		public Animation _anim;

		public enum eventType {
			animate,
			enablePM,
			disablePM,
			setAmbientIntensity,
			setAmbientColor,
			setCameraMoveTo,
			setCameraAttachToPlayer,
			setCameraOffset,
			setCameraLookatOffset,
			setCameraClippingPlane,
			setDefaultOptionsMenu,
			setSpriteColor,
			setCameraCopyRotation,
			setCameraDOFTarget,
			setCameraDOFPlayer,
			playMovieTexture,
			stopMovieTexture,
			enableGameobject,
			disableGameobject,
			setDOFAperature,
			setVideoClip
		}

		public void Function() {
			switch (this.evnt) {
				case eventType.animate:
					// Plays the Animation component's default clip; this case has no null guard,
					// unlike the display and transform helpers.
					_anim.Play ();
					break;
				case eventType.enablePM:
					SetPuzzleModeState(true);
					break;
				case eventType.disablePM:
					SetPuzzleModeState(false);
					break;
				case eventType.setAmbientIntensity:
					SetAmbientIntensity(_float);
					break;
				case eventType.setAmbientColor:
					SetAmbientColor(_color);
					break;
				case eventType.setCameraCopyRotation:
					SetCameraCopyRotation(_trans);
					break;
				case eventType.setCameraMoveTo:
					SetCameraMoveTo(_trans, _float);
					break;
				case eventType.setCameraAttachToPlayer:
					SetCameraAttachToPlayer(_float);
					break;
				case eventType.setCameraOffset:
					SetCameraOffset(_vector3, _float);
					break;
				case eventType.setCameraLookatOffset:
					SetCameraLookatOffset(_vector3, _float);
					break;
				case eventType.setCameraClippingPlane:
					SetCameraClippingPlane(_float);
					break;
				case eventType.setDefaultOptionsMenu:
					SetDefaultOptionsMenu(_worldDisplay);
					break;
				case eventType.setCameraDOFTarget:
					SetCameraDOFTarget(_trans);
					break;
				case eventType.setCameraDOFPlayer:
					SetCameraDOFPlayer();
					break;
				case eventType.playMovieTexture:
					PlayMovieTexture(_worldDisplay, true);
					break;
				case eventType.stopMovieTexture:
					PlayMovieTexture(_worldDisplay, false);
					break;
				case eventType.setVideoClip:
					SetVideoClip(_worldDisplay, _videoClip);
					break;
				case eventType.enableGameobject:
					SetGameObjectActive(_trans, true);
					break;
				case eventType.disableGameobject:
					SetGameObjectActive(_trans, false);
					break;
				case eventType.setDOFAperature:
					// SetDOFAperture takes a Vector2, so _vector3 is implicitly converted and its
					// z is dropped, e.g. (2, 3, 4) becomes (2, 3).
					SetDOFAperture(_vector3);
					break;
			}
		}

		/// <summary>
		/// RenderSettings is scene-wide, so this changes ambient light for every object, not just
		/// ones near this event.
		/// </summary>
		public static void SetAmbientIntensity (float ambientValue) {
			RenderSettings.ambientIntensity = ambientValue;
		}
		public static void SetDOFAperture(Vector2 values) {
		}
		public static void SetAmbientColor (Color color) {
			RenderSettings.ambientLight = color;
		}
		/// <summary>
		/// true asks the display to show its video screen and false to hide it; a null display logs
		/// an error instead of throwing.
		/// </summary>
		public static void PlayMovieTexture(WorldDisplay wd, bool value) {
			if (wd != null) {
				wd.DisplayVideoScreen (value);
			} else {
				Debug.LogError("World event doesn't have an object assigned for options menu use: ");
			}
		}
		public static void SetVideoClip(WorldDisplay wd, VideoClip vc) {
			if (wd != null) {
				wd.SetVideoClip (vc);
			} else {
				Debug.LogError ("World event doesn't have an object assigned for options menu use: ");
			}
		}
		/// <summary>
		/// Writes the static PuzzleMode.Enabled flag, so the change is global rather than tied to
		/// this event.
		/// </summary>
		public static void SetPuzzleModeState(bool state) {
			if (state) {
				PuzzleMode.Enabled = true;
			} else {
				PuzzleMode.Enabled = false;
			}
		}
		public static void SetCameraDOFPlayer () {
		}
		public static void SetCameraDOFTarget (Transform trans) {
		}
		public static void SetCameraCopyRotation (Transform trans) {
		}
		public static void SetCameraAttachToPlayer (float value) {
		}
		public static void SetCameraMoveTo(Transform trans, float value) {
		}
		public static void SetCameraOffset(Vector3 value, float value1) {
		}
		public static void SetCameraLookatOffset (Vector3 value, float value1) {
		}
		public static void SetCameraClippingPlane(float value) {
		}
		/// <summary>
		/// The argument is ignored; calling this only logs a warning.
		/// </summary>
		public static void SetDefaultOptionsMenu(WorldDisplay value) {
			Debug.LogWarning("functionality no longer available");
		}

		/// <summary>
		/// Unity's bool conversion of a Transform is false for null or destroyed objects, so a
		/// missing target is skipped silently; the flag applies to the whole GameObject.
		/// </summary>
		public static void SetGameObjectActive(Transform trans, bool value) {
			if (trans) {
				trans.gameObject.SetActive(value);
			}
		}
	}
}
