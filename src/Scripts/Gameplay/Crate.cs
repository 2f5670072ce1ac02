/*
 * Makes a crate the player can latch onto, drag sideways, drop through from above and carry
 * through portals. UpdateInput plays the start sound, tracks reach and toggles the latch through
 * Hands requests. The Hands callbacks switch the saved grabbed flag, the player motor link and the
 * physics layer. UpdateSim plays the landing sound and moves the crate toward a point beside the
 * latched player. The trigger callbacks keep inReach, and the portal callbacks set inTransit so
 * the crate follows the player at a fixed offset.
 */
namespace AlriVex
{
	using UnityEngine;

	[AddComponentMenu("ALRIVEX/Platforms/Crate")]
	public class Crate : Movable
	{
		/// <summary>
		/// Seconds the player must have stood on ground since landing before holding down drops
		/// them through the crate.
		/// </summary>
		public const float MINIMUM_GROUNDTIME = 0.05f;

		/// <summary>
		/// Seconds the player bit stays cleared from collisionUp after a drop-through, restored
		/// through Invoke.
		/// </summary>
		public float disableTime = 0.2f;
		[SaveField(10, "IG")]
		public Property<bool> grabbed;

		/// <summary>
		/// Grounded state from the previous sim step, so the drop sound fires only on the step the
		/// crate lands.
		/// </summary>
		public bool groundLast;

		/// <summary>
		/// Horizontal velocity from the previous input step; the start sound plays only when it
		/// goes from exactly zero to nonzero.
		/// </summary>
		public float xVelLast;

		/// <summary>
		/// When set, acts like an Interact press on the next eligible input step, and is cleared
		/// once a latch or unlatch request is made.
		/// </summary>
		public bool latchOverride;

		/// <summary>
		/// Crate position minus player position, captured on portal entry and reapplied while in
		/// transit.
		/// </summary>
		Vector3 offset;

		/// <summary>
		/// Current horizontal gap between player and crate target, eased by UpdateSim toward 1.2,
		/// 0.3 or 0.7.
		/// </summary>
		public float hands = 0.7f;

		public override bool CanSaveMidGame() => true;
		public override float DirtyTime 
		{
			get
			{
				return (myDynamicObject.velocity == Vector3.zero) ? 0 : 1;
			}
		}

		public override void Init()
		{
			base.Init();
			grabbed = new Property<bool>(false);
		}

		public override void Activate(bool activate)
		{
			isActivated = activate;
			// Interpolation follows activation; base Activate is not called.
			myDynamicObject.interpolate = activate;
		}

		public override void EntityStart()
		{
			base.EntityStart();

			if (grabbed.Value)
			{
				// A save can restore grabbed as true, and re-requesting the latch reattaches Hands
				// and the player motor.
				Hands.RequestInteract(Hands.InteractType.crateLatch, this, 1f, LatchCallback);
			}
		}

		public void LatchCallback(bool playsound)
		{
			grabbed.Value = true;

			Hands.LatchProp(this);
			PlayerMotorBest.LatchedToCrate(this);

			myDynamicObject.layer = PhysicsCat.latched;
		}

		public void UnlatchCallback(bool playsound)
		{
			// The guard makes repeated unlatches a no-op, so trigger exit, jump and reset can all
			// call it.
			if (grabbed.Value)
			{
				grabbed.Value = false;

				Hands.UnlatchProp();
				PlayerMotorBest.UnlatchToCrate();

				myDynamicObject.layer = PhysicsCat.movable;
			}
		}

		public override void UpdateInput()
		{
			if (isActivated == false)
				return;

			if (myDynamicObject.velocity.x != 0 && xVelLast == 0)
			{
				ContentManager_Audio.SetEvent("Crate_Start");
			}

			xVelLast = myDynamicObject.velocity.x;

			CheckInReach();
			PressedDown();

			if (inReach)
			{
				if (InputManager.GetButtonDown("Interact") || latchOverride)
				{
					if (!inTransit)
					{
						// A latch or unlatch is requested only when the player's y is above the
						// crate's pivot y.
						if (PlayerMotorBest.GetPosition3().y > transform.position.y)
						{
							latchOverride = false;

							if (!grabbed.Value)
							{
								Hands.RequestInteract(Hands.InteractType.crateLatch, this, 1f, LatchCallback);
							}
							else
							{
								Hands.RequestInteract(Hands.InteractType.crateUnlatch, this, 1f, UnlatchCallback);
							}
						}
					}
				}
			}
		}

		const float HANDS_RANGE = 0.7f;

		public override void UpdateSim()
		{
			if (isActivated == false)
				return;

			bool grounded = myDynamicObject.groundPercentage > 0;

			// Requiring y velocity at or below zero keeps contact made while moving upward from
			// counting as a landing.
			if (!groundLast && grounded && myDynamicObject.velocity.y <= 0)
			{
				ContentManager_Audio.SetEvent("Crate_Drop");
			}
			groundLast = grounded;

			if (inTransit)
			{
				Vector3 position = PlayerMotorBest.GetPosition3() + offset;
				myDynamicObject.SetPosition(position);
			}
			else if (grabbed.Value && inReach)
			{
				// Jump or a down press unlatches, but the push below still runs this step.
				if (InputManager.GetButtonDown("Jump") || InputManager.GetNegativeButton("Move Vertical"))
				{
					UnlatchCallback(true);
				}

				float inputX = InputManager.GetAxis("Move Horizontal");

				if (inputX != 0)
				{
					Vector3 playerBasis = PlayerMotorBest.GetPosition();

					float playerDirection = PlayerMotorBest.instance.latchDir;

					// Targets are 1.2 when the crate is half or less grounded, the player is
					// grounded and latchDir equals minus the input sign; 0.3 when the crate is
					// half or less grounded and the player is airborne; otherwise 0.7. The step is
					// abs(inputX) times 0.04, so full input moves hands from 0.7 to 1.2 in 13
					// steps.
					if (myDynamicObject.groundPercentage <= 0.5f && PlayerMotorBest.instance.grounded && playerDirection == -Mathf.Sign(inputX))
					{
						hands = Mathf.MoveTowards(hands, HANDS_RANGE + 0.5f, Mathf.Abs(inputX) * 4 * 0.01f);
					}
					else if (myDynamicObject.groundPercentage <= 0.5f && !PlayerMotorBest.instance.grounded)
					{
						hands = Mathf.MoveTowards(hands, HANDS_RANGE - 0.4f, Mathf.Abs(inputX) * 4 * 0.01f);
					}
					else
					{
						hands = Mathf.MoveTowards(hands, HANDS_RANGE, Mathf.Abs(inputX) * 4 * 0.01f);
					}

					// The target x sits hands units from the player, on the side opposite
					// latchDir.
					playerBasis.x -= hands * PlayerMotorBest.instance.latchDir;

					// The point half a unit right of the transform stands for the crate here: with
					// it at 2.0, a target of 1.3 and full input, newX is 1.96 and the push is
					// -0.04.
					float newX = Mathf.MoveTowards(transform.position.x + 0.5f, playerBasis.x, Mathf.Abs(InputManager.GetAxis("Move Horizontal")) * 4 * 0.01f);

					Debug.DrawRay(new Vector3(transform.position.x + 0.5f, transform.position.y, transform.position.z), Vector3.up, Color.yellow);

					float pushAmount = newX - (transform.position.x + 0.5f);
					myDynamicObject.Translate(pushAmount);
				}
			}
		}
		
		void PressedDown()
        {
			// A drop-through needs down held, a landing older than MINIMUM_GROUNDTIME, this
			// crate's first collider nearest the player's feet, and a grounded player.
			if (InputManager.GetNegativeButton("Move Vertical") && Time.time - PlayerMotorBest.instance.landedGroundTime > MINIMUM_GROUNDTIME
				&& PlayerMotorBest.ClosestToFeetInstanceID_Any() == myDynamicObject.myCollider[0].gameObject.GetInstanceID()
				&& PlayerMotorBest.IsGrounded())
            {
                DisablePlatformPlayer();
                // Invoke finds the method by its name string, so renaming EnablePlatformPlayer
                // stops the collision from coming back.
                Invoke("EnablePlatformPlayer", disableTime);
            }
        }

        void DisablePlatformPlayer()
        {
            // Clearing only the player bit lets the player fall through while the crate's other
            // upward collisions stay.
            myDynamicObject.collisionUp = myDynamicObject.collisionUp & (~PhysicsCat.player);
        }

        void EnablePlatformPlayer()
        {
            myDynamicObject.collisionUp = myDynamicObject.collisionUp | (PhysicsCat.player);
        }

        public override void EnteringPortal(Vector3 direction)
		{
			// Sideways portals make the crate kinematic while it follows; z-axis portals follow
			// without that; other directions do nothing.
			if (Mathf.Abs(direction.x) == 1)
			{
				inTransit = true;
				myDynamicObject.IsKinematic = true;
				offset = transform.position - PlayerMotorBest.GetPosition3();
			}
			else if (Mathf.Abs(direction.z) == 1)
			{
				inTransit = true;
				offset = transform.position - PlayerMotorBest.GetPosition3();
			}

		}

		public override void ExitingPortal(Vector3 direction)
		{
			// A z-axis exit snaps to the player offset and leaves IsKinematic as is; any other
			// exit ends transit and restores physics.
			if (Mathf.Abs(direction.z) == 1)
			{
				Vector3 position = PlayerMotorBest.GetPosition3() + offset;
				myDynamicObject.SetPosition(position);

				inTransit = false;
			}
			else
			{
				inTransit = false;
				myDynamicObject.IsKinematic = false;
			}
		}

		public void OnTriggerEnter2D(Collider2D other)
		{
			if (other.tag == "Player")
			{
				inReach = true;
			}
		}

		public void OnTriggerExit2D(Collider2D other)
		{
			// During transit the crate keeps its reach and latch even when the trigger loses the
			// player.
			if (other.tag == "Player" && !inTransit)
			{
				if (grabbed.Value)
				{
					UnlatchCallback(true);
				}

				inReach = false;
			}
		}

		protected override void HardResetProp()
		{
			base.HardResetProp();

			if (grabbed.Value)
			{
				UnlatchCallback(false);
			}
			inTransit = false;
			inReach = false;
			grabbed.Value = false;
			myDynamicObject.IsKinematic = false;
		}

		public override void OnDestroyProp()
		{
			base.OnDestroyProp();
			// The hard reset releases any latch before the crate goes away.
			HardResetProp();
		}
	}
}
