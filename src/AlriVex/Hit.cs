/*
 * Holds up to two raycast hits and the static or dynamic objects behind them, with index choosing
 * which slot the single-value properties read. UpdateDistances turns a hit's distance into a
 * signed surface offset and predicts the next offset from the current slot's vertical velocity. A
 * missing dynamic object reads as zero velocity and as not pushable.
 */
using System;
using UnityEngine;

namespace AlriVex
{
	public class Hit : MonoBehaviour
	{
		public int instanceID;

		public float hitCount = 0f;

		public DynamicObject[] dynamicObject = new DynamicObject[2];

		public StaticObject[] staticObject = new StaticObject[2];

		public RaycastHit2D[] hits = new RaycastHit2D[2];

		public float[] disToSur = new float[2];

		public float[] disToSurUpcoming = new float[2];

		public int index = 0;

		public float DisToSur
		{
			get
			{
				return disToSur[index];
			}
			set
			{
				disToSur[index] = value;
			}
		}

		public float DisToSurUpcoming
		{
			get
			{
				return disToSurUpcoming[index];
			}
			set
			{
				disToSurUpcoming[index] = value;
			}
		}

		public float GetDeltaY
		{
			get
			{
				if (dynamicObject[index] != null)
				{
					return dynamicObject[index].velocity.y;
				}
				return 0f;
			}
		}

		public float GetDeltaX
		{
			get
			{
				if (dynamicObject[index] != null)
				{
					return dynamicObject[index].velocity.x;
				}
				return 0f;
			}
		}

		public float GetPointYUpcoming()
		{
			// Hit point shifted by one velocity step; a hit with no dynamic object stays where it
			// is.
			return hits[index].point.y + ((dynamicObject[index] != null) ? dynamicObject[index].velocity.y : 0f);
		}

		public float GetPointXUpcoming()
		{
			return hits[index].point.x + ((dynamicObject[index] != null) ? dynamicObject[index].velocity.x : 0f);
		}

		public bool pushable
		{
			get
			{
				return dynamicObject[index] != null && dynamicObject[index].pushable;
			}
		}

		public bool IgnoreHCollision
		{
			get
			{
				return staticObject[index] != null && staticObject[index].ignoreHCollision;
			}
		}

		public bool IgnoreVCollision
		{
			get
			{
				return dynamicObject[index] != null && dynamicObject[index].ignoreVCollision;
			}
		}

		public bool hitSomething
		{
			get
			{
				return hitCount > 0f;
			}
		}

		public bool IsMovingVertical
		{
			get
			{
				return GetDeltaY != 0f;
			}
		}

		/// <summary>
		/// Needs a dynamic object in the current slot. Mathf.Sign returns 1 for zero, so an object
		/// that is not moving does not count as moving down.
		/// </summary>
		public bool IsMovingDown
		{
			get
			{
				return Mathf.Sign(dynamicObject[index].velocity.y) == -1f;
			}
		}

		/// <summary>
		/// The offset is collider size minus hit distance, so size 0.5 and distance 0.6 give -0.1.
		/// The upcoming value adds the Y velocity of the indexed slot, and both values snap to 0
		/// within 0.001.
		/// </summary>
		public void UpdateDistances(int hitIndex, float colliderSize)
		{
			disToSur[hitIndex] = 0f - (hits[hitIndex].distance - colliderSize);
			disToSurUpcoming[hitIndex] = disToSur[hitIndex] + GetDeltaY;
			if (Mathf.Abs(disToSur[hitIndex]) < 0.001f)
			{
				disToSur[hitIndex] = 0f;
			}
			if (Mathf.Abs(disToSurUpcoming[hitIndex]) < 0.001f)
			{
				disToSurUpcoming[hitIndex] = 0f;
			}
		}
	}
}
