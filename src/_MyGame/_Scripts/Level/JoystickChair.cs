/*
 * A seat that, while activated and with the player in its trigger, passes this level's name to
 * WorldController.ControllerFunction when Action is pressed.
 */
using UnityEngine;

namespace AlriVex
{
	public class JoystickChair : Actionable
	{
		public bool inReach;

		public override void Activate(bool activate)
		{
			isActivated = activate;
		}

		public override void UpdateInput()
		{
			if (isActivated && inReach && InputManager.GetButtonDown("Action"))
			{
				WorldController.ControllerFunction(GetLevelName());
			}
		}

		/// <summary>
		/// Stay is used instead of Enter, so inReach is set again on each physics step the player
		/// remains, even after a reset has cleared it.
		/// </summary>
		private void OnTriggerStay2D(Collider2D other)
		{
			if (other.tag == "Player")
			{
				inReach = true;
			}
		}

		private void OnTriggerExit2D(Collider2D other)
		{
			if (other.tag == "Player")
			{
				inReach = false;
			}
		}

		protected override void HardResetProp()
		{
			inReach = false;
		}

		public override void OnDestroyProp()
		{
			base.OnDestroyProp();
			inReach = false;
		}
	}
}
