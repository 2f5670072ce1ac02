/*
 * Letterboxes or pillarboxes the listed cameras to 16:9, rechecking the screen size once a second
 * from a coroutine started in Start. The static helpers work on the fullscreen resolution list
 * captured in Start, so they need Start to have run first. GetRect maps pixel rects into the same
 * 16:9 area.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AlriVex
{
	public class ScreenUtility : MonoBehaviour
	{
		public List<Camera> cameras;
		WaitForSeconds updateInterval = new WaitForSeconds(1f);
		static float targetAspectRatio = 16f / 9f;
		private float lastWidth = 0;
		private float lastHeight = 0;
		bool updateAspect = true;
		static Resolution[] fullscreenResolutions;
		
		public static ScreenUtility instance;

		void Awake()
		{
			instance = this;
		}

		void Start()
		{
			fullscreenResolutions = Screen.resolutions;
			StartCoroutine(UpdateAspectRatio());
		}

		public static int FullscreenResolutionCount {
			get {return fullscreenResolutions.Length;}
		}

		/// <summary>
		/// Returns the first listed resolution whose width and height both match the current one;
		/// windowed mode or no match returns -1.
		/// </summary>
		public static int CurrentResolutionIndex(bool fullscreen)
		{
			if(fullscreen)
			{
				for (int i = 0; i < fullscreenResolutions.Length; i++)
				{
					if(Screen.currentResolution.width == fullscreenResolutions[i].width)
					if(Screen.currentResolution.height == fullscreenResolutions[i].height)
					return i;
				}
				Debug.Log("Resolution isn't supported for fullscreen");
				return -1;
			}
			else return -1;
		}

		public static Vector2 GetResolution(int index)
		{
			if(index == -1)
			return new Vector2(Screen.width, Screen.height);
			else return new Vector2(fullscreenResolutions[index].width, fullscreenResolutions[index].height);
		}

		/// <summary>
		/// Index -1 reapplies the current size in windowed mode; any other index goes fullscreen at
		/// that listed size.
		/// </summary>
		public static void SetScreenResolution(int index)
		{
			Vector2 res = GetResolution(index);
			Screen.SetResolution((int)res.x, (int)res.y, index == -1 ? false : true);
		}

		IEnumerator UpdateAspectRatio()
		{	
			while (updateAspect)
			{
				// Cameras are only reset when the size has changed since the last poll.
				if (Screen.width != lastWidth || Screen.height != lastHeight)
				{
					lastWidth = Screen.width;
					lastHeight = Screen.height;
					for(int i = 0; i < cameras.Count; i++)
					SetAspectRatio(cameras[i]);
				}
				yield return updateInterval;
			}
		}

		public static Rect GetRect(Rect r)
		{
			return GetRect(r.x, r.y, r.width, r.height);
		}

		public static Rect GetRect(float x, float y, float width, float height)
		{
			float windowaspect = (float)Screen.width / (float)Screen.height;
			float scaleheight = windowaspect / targetAspectRatio;

			Rect postR = new Rect();

			// A screen narrower than 16:9 is letterboxed: at 800x600, scaleheight is 0.75, so
			// height shrinks to 75% and y shifts by the 75-pixel band plus y*0.75.
			if (scaleheight < 1.0f)
			{
				postR.width = width;
				postR.height = height * scaleheight;
				postR.x = x;
				postR.y = ((Screen.height - Screen.height * scaleheight) / 2) + (y * scaleheight);
			}
			else
			{
				float scalewidth = 1f / scaleheight;
				postR.width = width * scalewidth;
				postR.height = height;
			 	postR.x = ((Screen.width - Screen.width * scalewidth) / 2) + (x * scalewidth);
				postR.y = y;
			}
			return postR;
		}

		public void SetAspectRatio(Camera camera)
		{
			float windowaspect = (float)Screen.width / (float)Screen.height;
			float scaleheight = windowaspect / targetAspectRatio;

			// Same split in viewport units: at 2560x1080 scaleheight is about 1.33, which gives
			// width 0.75 centred at x 0.125.
			if (scaleheight < 1.0f)
			{
				Rect rect = camera.rect;
				rect.width = 1.0f;
				rect.height = scaleheight;
				rect.x = 0;
				rect.y = (1.0f - scaleheight) / 2.0f;
				camera.rect = rect;
			}
			else
			{
				float scalewidth = 1.0f / scaleheight;

				Rect rect = camera.rect;
				rect.width = scalewidth;
				rect.height = 1.0f;
				rect.x = (1.0f - scalewidth) / 2.0f;
				rect.y = 0;
				camera.rect = rect;
			}
		}
	}
}
