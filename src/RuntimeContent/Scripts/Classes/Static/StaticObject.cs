/*
 * A PhysicsObject that keeps a Prop reference and does nothing when its prop is destroyed.
 */
using UnityEngine;

namespace AlriVex
{
	public class StaticObject : PhysicsObject
	{
		public Prop connectedProp;

		/// <summary>
		/// The empty body does not call base, so the inherited OnDestroyProp behaviour is skipped
		/// for this type.
		/// </summary>
		public override void OnDestroyProp()
		{
		}
	}
}
