/*
 * Enumerates subgroup identifiers: Dynamic, Static, Background and Utility.
 */
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AlriVex
{
	public enum subGroupID
	{
		Dynamic,
		Static,
		Background,
		Utility
	}
}
