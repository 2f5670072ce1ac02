/*
 * A bounce pad. Each sim tick, while on, it launches the player with force when their feet are
 * mostly or only on this pad and they are grounded, and plays its animation and sound. The Force
 * setter keeps the dynamic object's bounceForce in step with the saved force. Linked props switch
 * it on and off through FunctionSet, and clearing a link or destroying it turns it back on.
 */
using UnityEngine;

namespace AlriVex
{
	public class JumpPad : Actionable
	{
		[SaveField(10, "F")]
		public float force = 15f;
		public float Force {
			get { return force; }
			set {
				force = value;
				myDynamicObject.bounceForce = this.force;
			}
		}
		public SpriteRenderer statusDot;
		private bool isOn = true;
		public float maxForce;
		public Animation anim;
		public override void EntityStart()
		{
			base.EntityStart();
			myDynamicObject.bounceForce = this.force;
		}

		public override void ClearLink(Actionable link)
		{
			base.ClearLink(link);
			EnableDisableJump(true);
		}

		public override void UpdateSim()
		{
			if (isOn)
			{
				if (PlayerMotorBest.FeetMostlyTouching(base.gameObject.GetInstanceID()) || PlayerMotorBest.FeetTouching_Only(base.gameObject.GetInstanceID()))
				{
					if (PlayerMotorBest.IsGrounded())
					{
						PlayerMotorBest.Jump(this.force);
						PlayAnimSound();
					}
				}
			}
		}

		public void EnableDisableJump(bool value)
		{
			// Bounciness, the on flag and the status dot always change together, and the prop is
			// marked dirty.
			myDynamicObject.isBouncy = value;
			isOn = value;
			statusDot.enabled = value;
			dirtyTime = 1f;
		}

		public override void FunctionSet(Prop callerProp, bool value)
		{
			EnableDisableJump(value);
		}

		public override void PlayAnimSound()
		{
			anim.Play();
			ContentManager_Audio.SetEvent("Jumppad_Bounce", true);
		}

		public override void OnDestroyProp()
		{
			base.OnDestroyProp();
			EnableDisableJump(true);
		}
	}
}
