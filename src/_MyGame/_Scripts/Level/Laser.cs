/*
 * A rotatable laser that raycasts along its local right axis, stretches its beam sprite to the
 * first hit and moves the end marker there. Each sim tick it marks itself dirty while its level is
 * current. While activated and on, it fails the level if the first hit carries the Player tag. The
 * hit collider's instance ID is kept so the break sound plays only when the beam lands on a
 * different collider. A Button caller toggles it whatever the value, and clearing a link or
 * destroying it turns it back on.
 */
using UnityEngine;

namespace AlriVex
{
	public class Laser : Actionable
	{
		public SpriteRenderer statusDot;

		private const float MAX_DISTANCE = 100f;

		public Transform laserOrigin;

		public Transform laserEnd;

		public LayerMask layermask;

		public SpriteRenderer spriteRenderer;

		private Vector2 dir;

		private bool isOn = true;

		private Vector2 laserEndOffset = new Vector2(0f, 0f);

		public Vector2 laserLineOffset = new Vector2(-0.34f, 0f);

		/// <summary>
		/// A one-element buffer, so RaycastNonAlloc stores only a single hit and only that hit is
		/// examined.
		/// </summary>
		private RaycastHit2D[] hits = new RaycastHit2D[1];

		private int hitInstanceID;

		public override bool CanRotate()
		{
			return true;
		}

		public override void EntityAfterStart()
		{
			base.EntityAfterStart();
			if (isOn)
			{
				Fire(false, false);
			}
		}

		public override void UpdateSim()
		{
			if (levelImproved.IsCurrent)
			{
                dirtyTime = 1f;   
			}
            if (!isActivated)
			{
				return;
			}
			if (isOn && Fire(false, true))
			{
				GameManager.FailedLevel();
			}
		}

		public bool Fire(bool forceUpdateVisual, bool playSound)
		{
			dir = base.transform.TransformDirection(Vector2.right);
			// Only hits within one unit of the laser's z depth count.
			if (Physics2D.RaycastNonAlloc(laserOrigin.position, dir, hits, MAX_DISTANCE, layermask, base.transform.position.z - 1f, base.transform.position.z + 1f) > 0 && (bool)hits[0].collider)
			{
				// Visuals are rewritten only when forced, as after ImportantChange or a reset, or
				// when the hit point has moved.
				if (forceUpdateVisual || (laserEnd.position.x != hits[0].point.x || laserEnd.position.y != hits[0].point.y))
				{
					spriteRenderer.size = new Vector2(hits[0].distance + laserLineOffset.x, 1f);
					laserEnd.position = new Vector3(hits[0].point.x + laserEndOffset.x, hits[0].point.y, laserEnd.position.z);
				}
				int previousHitID = hitInstanceID;
				hitInstanceID = hits[0].collider.GetInstanceID();
				if (playSound && hitInstanceID != previousHitID)
				{
					ContentManager_Audio.SetEvent("Laser_Break", true);
				}
				if (hits[0].collider.tag == "Player")
				{
					return true;
				}
			}
			return false;
		}

		public override void ImportantChange()
		{
			if (isOn)
			{
				Fire(true, true);
			}
		}

		public override void OnAfterResetProp()
		{
			if (isOn)
			{
				Fire(true, false);
			}
		}

		public override void ClearLink(Actionable link)
		{
			base.ClearLink(link);
			TurnOnOff(true);
		}

		public void TurnOnOff(bool value)
		{
			laserEnd.gameObject.SetActive(value);
			spriteRenderer.gameObject.SetActive(value);
			isOn = value;
			statusDot.enabled = value;
		}

		public override void FunctionSet(Prop callerProp, bool value)
		{
			if (callerProp.info.type == EntityType.Button)
			{
				TurnOnOff(!isOn);
				ContentManager_Audio.SetEvent("Laser_Break", true);
			}
			else
			{
				TurnOnOff(value);
				ContentManager_Audio.SetEvent("Laser_Break", true);
			}
		}

		public override void OnDestroyProp()
		{
			base.OnDestroyProp();
			TurnOnOff(true);
		}
	}
}
