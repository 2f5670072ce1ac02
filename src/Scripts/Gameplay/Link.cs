/*
 * Pairs two portals with a speed; GetOtherDoor returns portalB for portalA, portalA otherwise.
 */
namespace AlriVex
{
	using UnityEngine;

	public class Link : Prop
	{
		[Header("Link")]
		public Portal portalA;
		[Header("Link")]
		public Portal portalB;

		public float speed;

		public Portal GetOtherDoor(Portal portalX)
		{
			if (portalX == portalA) return portalB;
			else return portalA;
		}
	}
}
