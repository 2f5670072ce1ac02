/*
 * A level exit region that completes the level when the player is inside it. If a prop tag is
 * required, a collider with that tag must also be inside. propTagIndex selects from
 * propTagStrings, and index 0 means no prop is needed. The reach flags are tracked even while
 * inactive, but completion is checked only on a trigger entry while activated.
 */
using System.Collections.Generic;
using AlriVex;
using UnityEngine;

namespace AlriVex
{
	public class Exit : BoundsBase
	{
		[SaveField(10, "PT")]
		public int propTagIndex;
		public BoxCollider2D triggerCollider;
		public bool playerInReach;
		public bool propInReach;
		public static List<string> propTagStrings = new List<string>
		{
			"None",
			"Key",
			"Crate",
			"WireSign",
			"ComponentPiece"
		};

		public override void Activate(bool activate)
		{
			isActivated = activate;
		}

		public override void UpdateSize()
		{
			base.UpdateSize();
			triggerCollider.size = new Vector2(width, height);
			// Offset by half the size so the box starts at the prop's origin and extends toward +x
			// and +y.
			triggerCollider.offset = new Vector2(width * 0.5f, height * 0.5f);
		}

		public void OnTriggerEnter2D(Collider2D collision)
		{
			Debug.Log(collision.tag);
			if (collision.tag == "Player")
			{
				playerInReach = true;
			}
			if (collision.tag == propTagStrings[propTagIndex])
			{
				propInReach = true;
			}
			if (!isActivated)
			{
				return;
			}
			if (playerInReach)
			{
				if (propInReach || propTagIndex == 0)
				{
					levelImproved.Completed = true;
				}
			}
		}

		public void OnTriggerExit2D(Collider2D collision)
		{
			if (collision.tag == "Player")
			{
				playerInReach = false;
			}
			if (collision.tag == propTagStrings[propTagIndex])
			{
				propInReach = false;
			}
		}
	}
}
