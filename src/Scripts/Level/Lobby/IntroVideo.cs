using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Video;

namespace AlriVex {
	/// <summary>
	/// Introductory video sequence
	/// </summary>
	/// <remarks>
	/// This code fades out a loading screen and fades in a given camera (intro video) after a set amount of seconds
	/// 
	/// </remarks>
	public class IntroVideo : MonoBehaviour {
		public Camera cam;

		public VideoPlayer player;
		
		public Image loadingScreen_Foreground;
		public Image loadingScreen_Background;
		
		/// <summary>
		/// color that the loading screen should be at
		/// </summary>
		public Color fadedoutColor;
		
		/// <summary>
		/// The animation curve for fading the screen in/out
		/// </summary>
		/// <remarks>Set the curve so it display 1-value/percent cleared as a linear fade</remarks>
		public AnimationCurve loadingScreen_Curve;
		
		/// <summary>
		/// How many second should the fade take (fadesecond + fadeDuration roughly equals the total length
		/// of the introduction)
		/// </summary>
		public float loadingScreenFade = 6;
		
		/// <summary>
		/// How long until the clip show fade out
		/// </summary>
		[Tooltip("How long until the clip show fade out")]
		public float fadeTime = 32;
		
		/// <summary>
		/// How long should the clip should fade out
		/// </summary>
		public float fadeDuration = 2;
		
		/// <summary>
		/// The sequence in which the initial screen fades out
		/// </summary>
		/// <returns>IEnumerator (trap)</returns>
		public IEnumerator BlackScreenFadeOut_Sequence ()
		{
			//turn off black forground
			loadingScreen_Foreground.enabled = false;
			
			float alpha = 1;
			float startTime = Time.time;
			
			//grab reference to background color
			Color startColor = loadingScreen_Background.color;
			
			//linearly fade out
			while (alpha > 0) {
				//fade out evenly (1-percentage fade left)
				alpha = 1 - Mathf.Clamp01 ((Time.time - startTime) / loadingScreenFade);
				//add in cut to reduce a linear fade to a Fadeout
				alpha = Mathf.Pow (alpha, 2.2f);
				//apply curve fade
				alpha = loadingScreen_Curve.Evaluate (alpha);
				startColor.a = alpha;

				//apply fade to the variable
				loadingScreen_Background.color = startColor;

				yield return null;
			}

			//completely disable the background as there is no reason to render the texture after it is faded out
			loadingScreen_Background.enabled = false;
		}

		/// <summary>
		/// The sequence in which the black screen fades in
		/// </summary>
		/// <returns>IEnumerator (trap)</returns>
		public IEnumerator BlackScreenFadeIn_Sequence ()
		{
			float alpha = 0;
			float startTime = Time.time;
			
			//grab reference to background color
			Color startColor = loadingScreen_Background.color;
			startColor.a = 1;
			loadingScreen_Background.color = startColor;
			
			// enable background 
			loadingScreen_Background.enabled = true;
			
			//linearly fade in
			while (alpha < 1) {
				//fade in evenly (percentage faded)
				alpha = Mathf.Clamp01 ((Time.time - startTime) / loadingScreenFade);
				//add in cut to reduce a linear fade to a Fadeout
				alpha = Mathf.Pow (alpha, 2.2f);
				//apply curve fade
				alpha = loadingScreen_Curve.Evaluate (alpha);
				startColor.a = alpha;
				//apply fade to the variable
				loadingScreen_Background.color = startColor;

				yield return null;
			}
			
		}
		
		/// <summary>
		/// Fade the black screen in and out
		/// </summary>
		/// <param name="fadeout">If set to <c>true</c> fade out.</param>
		/// <param name="showLoadingLogo">If set to <c>true</c> Shows the loading logo.</param>
		public void BlackScreenFade (bool fadeout, bool showLoadingLogo)
		{
			//start fading coroutine
			if (fadeout) {
				StartCoroutine (BlackScreenFadeOut_Sequence ());
			} else {
				StartCoroutine (BlackScreenFadeIn_Sequence ());
			}
			
			
		}
		
		/// <summary>
		/// Preps the intro video and lock player controls
		/// </summary>
		/// <param name="prepIntroVideo">If set to <c>true</c> preps the intro video.</param>
		public void PrepIntro (bool prepIntroVideo)
		{
			//disable player and options controls
			Options.isDisabled = true;
			InputManager.InputDisabled = true;
			
			//if not showing intro, turn the camera off
			if (!prepIntroVideo) {
				cam.enabled = false;
			}
		}
		
		/// <summary>
		/// Plays the intro video or gives users access to player controls
		/// </summary>
		/// <param name="playIntroVideo">If set to <c>true</c> play intro video.</param>
		public void PlayIntro (bool playIntroVideo)
		{
			//if playing the intro, start coroutine, otherwise give players control
			if (playIntroVideo) {
				StartCoroutine (VideoSequence ());
			} else {
				Options.isDisabled = false;
				InputManager.InputDisabled = false;
			}
			
			//start fading out loadingscreen
			StartCoroutine (BlackScreenFadeOut_Sequence ());
		}
		
		/// <summary>
		/// The sequence in which the video plays
		/// </summary>
		/// <returns>IEnumerator (trap)</returns>
		/// <remarks>This sequence handles the timing of the video fade and, eventually disables the 
		/// camera and restores player controls</remarks>
		public IEnumerator VideoSequence ()
		{
			//play the lobby intro music
			ContentManager_Audio.SetEvent ("Music_LobbyIntro", true);
			
			//play video
			player.Play ();

			//begin fade when the lights are turned on
			yield return new WaitForSeconds (fadeTime);
			
			//turn off background clearing
			cam.clearFlags = CameraClearFlags.Nothing;
			
			//start fading alpha
			float alpha = 1;
			float startTime = Time.time;

			//linearly fade the alpha out
			while (alpha > 0) {
				alpha = 1 - Mathf.Clamp01((Time.time - startTime) / fadeDuration);
				player.targetCameraAlpha = alpha;
				yield return null;
			}
			
			//disable video and camera
			player.Stop ();
			cam.enabled = false;
			
			//give player back control
			Options.isDisabled = false;
			InputManager.InputDisabled = false;
		}
	}
}
