/*
 * Enumerates the player skin variants, with None as the last value.
 */
using UnityEngine;

namespace AlriVex
{
	public enum Player_SkinType
	{
		PlayerSkin_Male,
		PlayerSkin_Female,
		PlayerSkin_Dot,
		PlayerSkin_MaleMarker,
		PlayerSkin_Wheelchair,
		PlayerSkin_FemaleMarker,
		None
	}
}
