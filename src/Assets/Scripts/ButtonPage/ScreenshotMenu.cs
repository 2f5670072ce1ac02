using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace AlriVex
{
	public class ScreenshotMenu : Menu {

		byte[] encodedPNG;

		public Text captureButtonText;
		public Text bugDescription;

		public int screenShotWidth = 256;

		bool isCapturingSS;

		bool sendingBugInfo;

		public override void OpenMenu(bool value)
		{
			base.OpenMenu (value);
			if (value) 
			{
				GameManager.DeactivatePlayer ();
				PuzzleMode.EnabledSoft = false;
			} 
			else 
			{
				GameManager.ActivatePlayer ();
				PuzzleMode.EnabledSoft = true;
			}

		}

		public void CaptureScreenshot()
		{
			if (isCapturingSS == false) 
			{
				OpenMenu (false);
				StartCoroutine (CaptureScreenshotEndOfFrame ());
				isCapturingSS = true;
			}
		}

		void CapturedScreenshot()
		{
			isCapturingSS = false;


			captureButtonText.text = "Captured";

			OpenMenu (true);
		}

		public IEnumerator CaptureScreenshotEndOfFrame() 
		{
			// We should only read the screen after all rendering is complete
			yield return new WaitForEndOfFrame ();

			// Create a texture the size of the screen, RGB24 format
			int width = Screen.width;
			int height = Screen.height;
			Texture2D tex = new Texture2D (width, height, TextureFormat.RGB24, false);

			// Read screen contents into the texture
			tex.ReadPixels (new Rect (0, 0, width, height), 0, 0);
			tex.Apply ();

			//Resize the texture
			float percent = 1;
			if (width > this.screenShotWidth)
				percent = (float)screenShotWidth / (float)width;
			tex = Utilities.ResizeTexture (tex, Utilities.ImageFilterMode.Average, percent);

			// Encode texture into PNG
			encodedPNG = tex.EncodeToPNG ();
			GameObject.Destroy (tex);

			CapturedScreenshot ();
		}

		public void SendBugInfo()
		{
			Debug.LogError ("Functionality no longer available!");
		}
	}
}
