/*
 * Physics category flags in which each named value is one bit, so movable | carried gives 0x6,
 * while everything (-1) has every bit set.
 */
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
		latched = 0x20,
		corners = 0x40,
		door = 0x80,
		doorSlide = 0x100,
		eject = 0x200,
		imMovingItem = 0x400,
		slide = 0x800,
		solid = 0x1000
	}
}
