/*
 * Flat sprite skin that moves at 4, cannot jump and has zero gravity. UpdateAnimation gives the
 * animator horizontal speed as a fraction of PlayerMotorBest.moveSpeed and flips the sprite toward
 * the direction of travel. The hat, depth, color, pause and audio hooks do nothing.
 */
using UnityEngine;

namespace AlriVex
{
	[RequireComponent(typeof(Animator))]
	public class Player_Skin_Dot : Player_Skin
	{
		private PlayerMotorBest playerMotor;

		public Animator animator;

		public SpriteRenderer spriteRenderer;

		public override Transform AttachPoint
		{
			get
			{
				return base.transform;
			}
		}

		public override float MoveSpeed
		{
			get
			{
				return 4f;
			}
		}

		public override bool CanJump
		{
			get
			{
				return false;
			}
		}

		public override float Gravity
		{
			get
			{
				return 0f;
			}
		}

		private void Awake()
		{
			// Fixed sorting, so the sprite draws on Layer20 at order 10.
			spriteRenderer.sortingLayerID = SortingLayer.NameToID("Layer20");
			spriteRenderer.sortingOrder = 10;
		}

		public override void SetPlayerController(PlayerMotorBest player)
		{
			playerMotor = player;
		}

		public override void SetDepth(float value)
		{
		}

		public override void SetColorLayer(float r)
		{
		}

		public override void WearHat(int index)
		{
		}

		public override Sprite GetHatSprite(int max)
		{
			return null;
		}

		public override void HideVisual(bool value)
		{
			spriteRenderer.enabled = !value;
		}

		public override void PauseAnimation(bool pause)
		{
		}

		public override void ClearAnimation()
		{
			if ((bool)animator && animator.isActiveAndEnabled)
			{
				animator.SetFloat("velx", 0f);
			}
		}

		public override void SetSkinEnabled(bool value)
		{
			// Switches the animator and the sprite together, while HideVisual touches only the
			// renderer.
			animator.enabled = value;
			spriteRenderer.enabled = value;
		}

		public override void UpdateAudio()
		{
		}

		public override void UpdateAnimation()
		{
			// Requires SetPlayerController to have run first. For example, velocity.x of -3 with
			// moveSpeed 6 gives velx 0.5.
			animator.SetFloat("velx", Mathf.Abs(playerMotor.velocity.x) / PlayerMotorBest.moveSpeed);
			// At rest the flip is left alone, so the sprite keeps its last facing.
			if (Mathf.Abs(playerMotor.velocity.x) > 0f)
			{
				float direction = Mathf.Sign(playerMotor.velocity.x);
				if (direction == 1f && spriteRenderer.flipX)
				{
					spriteRenderer.flipX = false;
				}
				else if (direction == -1f && !spriteRenderer.flipX)
				{
					spriteRenderer.flipX = true;
				}
			}
		}
	}
}
