/*
 * A ScriptableObject asset that stores a list of level names.
 */
using UnityEngine;

namespace AlriVex
{
	[System.Serializable]
	public class PreloadLevelReference : ScriptableObject
	{
		public string[] levelNames;
	}
}
