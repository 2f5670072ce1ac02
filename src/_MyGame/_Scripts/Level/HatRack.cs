/*
 * A rack that displays and hands out hats. On start it picks the displayed hat from
 * ContentManager's hatProgress, clamped to 0..8, and two lower if the level is already completed.
 * The first interaction in an uncompleted level raises hatProgress by 2, up to 10, and completes
 * the level. Every interaction puts the displayed hat on the player, records it as current and
 * advances the display to the next hat.
 */
using UnityEngine;

namespace AlriVex
{
	public class HatRack : Actionable
	{
		public SpriteRenderer hat;
		public int hatIndex;
		private bool inTrigger;

		public override void EntityStart()
		{
			base.EntityStart();
			Player_Skin playerSkin = PlayerMotorBest.GetPlayerSkin();
			if (ContentManager.instance)
			{
				if (levelImproved.Completed)
				{
					hatIndex = UnityEngine.Mathf.Clamp(ContentManager.instance.hatProgress - 2, 0, 8);
				}
				else
				{
					hatIndex = UnityEngine.Mathf.Clamp(ContentManager.instance.hatProgress, 0, 8);
				}
				// The sprite is set only when a player skin exists.
				if (playerSkin)
					hat.sprite = playerSkin.GetHatSprite(hatIndex);
			}
		}

		public override void UpdateInput()
		{
			if (isActivated && inTrigger && InputManager.GetButtonDown("Interact"))
			{
				Hands.RequestInteract(Hands.InteractType.buttonPress, this, 1f, ButtonPressCallback, true);
			}
		}

		public void ButtonPressCallback(bool playsound)
		{
			if (!levelImproved.Completed)
			{
				ContentManager.instance.hatProgress = UnityEngine.Mathf.Clamp(ContentManager.instance.hatProgress + 2, 0, 10);
				levelImproved.Completed = true;
			}
			Player_Skin playerSkin = PlayerMotorBest.GetPlayerSkin();
			playerSkin.WearHat(hatIndex);
			ContentManager.instance.hatCurrent = hatIndex;
			// Repeat uses hatProgress as the cycle length, so hats 0 to hatProgress-1 rotate; e.g.
			// with hatProgress 4, index 3 wraps to 0.
			hatIndex = (int)UnityEngine.Mathf.Repeat(hatIndex + 1, ContentManager.instance.hatProgress);
			hat.sprite = playerSkin.GetHatSprite(hatIndex);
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
			if (isActivated && other.tag == "Player")
			{
				inTrigger = false;
			}
		}

		protected override void HardResetProp()
		{
			base.HardResetProp();
			inTrigger = false;
		}

		public override void OnDestroyProp()
		{
			inTrigger = false;
			base.OnDestroyProp();
		}
	}
}
