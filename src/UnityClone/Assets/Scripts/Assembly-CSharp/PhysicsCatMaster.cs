using UnityEngine;

namespace AlriVex
{
	[System.Flags]
	public enum PhysicsCat
	{
		none = 0,
		everything = -1,
		movable = 0x2,
		carried = 0x4,
		force = 0x8,
		player = 0x10,
		latched = 0x20
	}
}
