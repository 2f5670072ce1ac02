/*
 * An activatable portal. When the player is in its trigger and the portal object is active,
 * pressing Interact marks it in use, moves the player to playerPoint, disables movement and clears
 * player animations.
 */
using UnityEngine;

namespace AlriVex
{
	public class GameboyPortal : Actionable
	{
		public GameObject portal;
		public Transform playerPoint;
		public bool inUse;
		private bool inTrigger;

		public void SetPortalEnabled(bool enabled)
		{
			if (portal.activeSelf != enabled)
			{
				portal.SetActive(enabled);
			}
		}

		public override void UpdateInput()
		{
			if (!isActivated)
			{
				return;
			}
			if (inTrigger && portal.activeSelf)
			{
				if (InputManager.GetButtonDown("Interact"))
				{
					inUse = true;
					PlayerMotorBest.SetPosition(playerPoint.position);
					PlayerMotorBest.DisableMovement(true);
					PlayerMotorBest.ClearAnimations();
				}
			}
		}

		private void OnTriggerEnter2D(Collider2D other)
		{
			if (isActivated && other.tag == "Player")
			{
				inTrigger = true;
			}
		}

		private void OnTriggerExit2D(Collider2D other)
		{
			// Exits are ignored while inactive, so inTrigger can stay set across a deactivation.
			if (isActivated && other.tag == "Player")
			{
				inTrigger = false;
			}
		}
	}
}
