/*
 * Abstract base for player appearances. Each skin supplies its attach point, move speed, jump
 * ability and gravity, and implements hooks for animation, audio, hats, visibility, depth and
 * color. SetPlayerController gives the skin the controller it reads.
 */
using UnityEngine;

namespace AlriVex
{
	public abstract class Player_Skin : MonoBehaviour
	{
		public Player_SkinType skinType;

		private bool isEnabled;

		public abstract Transform AttachPoint
		{
			get;
		}

		public abstract float MoveSpeed
		{
			get;
		}

		public abstract bool CanJump
		{
			get;
		}

		public abstract float Gravity
		{
			get;
		}

		public abstract void WearHat(int index);

		public abstract Sprite GetHatSprite(int index);

		public abstract void SetColorLayer(float r);

		public abstract void UpdateAnimation();

		public abstract void UpdateAudio();

		public abstract void PauseAnimation(bool pause);

		public abstract void ClearAnimation();

		public abstract void SetSkinEnabled(bool value);

		public abstract void SetPlayerController(PlayerMotorBest player);

		public abstract void HideVisual(bool value);

		public abstract void SetDepth(float value);
	}
}
