/*
 * Holds a set of lights and a world-space Rect built in Awake from its corner transforms, with x
 * and y taken from bottomL. Callers can read the area and switch all of its lights on or off
 * together.
 */
using UnityEngine;

namespace AlriVex
{
	public class LightArea : MonoBehaviour
	{
		public Rect rect;
		public Light[] lights;
		public Transform topR, topL, bottomR, bottomL;
		bool isEnabled;

		public Rect GetRect
		{
			get
			{
				return rect;
			}
		}

		public bool IsEnabled
		{
			get
			{
				return isEnabled;
			}
		}

		public void EnableLights(bool value)
		{
			for (int i = 0; i < lights.Length; i++)
			{
				lights[i].enabled = value;
				isEnabled = value;
			}
		}

		void Awake()
		{
			isEnabled = true;
			rect = new Rect(bottomL.position.x, bottomL.position.y, topR.position.x - topL.position.x, topL.position.y - bottomL.position.y);
		}
	}
}
