/*
 * Animated 3D skin that moves at 6, can jump and uses -40 gravity. Each frame, UpdateAnimation
 * drives animator parameters from the controller's velocity, grounding and latch state. It also
 * smooths the push/pull and latch blends and turns the model toward forward, left or right,
 * swapping the hat sprite to match. UpdateAudio counts walked distance against a stride length to
 * trigger step sounds, and fires jump, fall and landing events when grounding or vertical velocity
 * changes. SetPlayerController must be called before either update.
 */
using UnityEngine;

namespace AlriVex
{
	public class Player_Skin_Female : Player_Skin
	{
		private PlayerMotorBest playerMotor;

		private const float PUSHPULL_SMOOTH = 5f;

		private const float LATCHED_SMOOTH = 5f;

		/// <summary>
		/// Turn rate in degrees per second, so a 90 degree turn takes 0.1 s.
		/// </summary>
		private const float ANGLE_PER_SECOND = 900f;

		private float pushPull;

		public float latched;

		public Animator animator;

		public GameObject skinRoot;

		public Sprite[] hatFronts;

		public Sprite[] hatSides;

		public SpriteRenderer hatFront;

		public SpriteRenderer hatSide;

		public SkinnedMeshRenderer skinnedMesh;

		public Material flattenMat;

		public Transform attachPoint;

		private Vector3 rot;

		private float lastFrameXVel;

		public float accumulatedDistance;

		public float steps;

		/// <summary>
		/// Distance between step sounds when walking freely; the two crate values apply while
		/// latched.
		/// </summary>
		public float stride = 1.7f;

		public float stride_Prev;

		public float stride_Crate_Push = 1.3f;

		public float stride_Crate_Pull = 1.05f;

		public override Transform AttachPoint
		{
			get
			{
				return attachPoint;
			}
		}

		public override float MoveSpeed
		{
			get
			{
				return 6f;
			}
		}

		public override bool CanJump
		{
			get
			{
				return true;
			}
		}

		public override float Gravity
		{
			get
			{
				return -40f;
			}
		}

		public void Awake()
		{
			skinnedMesh.sortingLayerID = SortingLayer.NameToID("Default");
			skinnedMesh.sortingOrder = 10;
		}

		public override void SetPlayerController(PlayerMotorBest player)
		{
			playerMotor = player;
		}

		public override void PauseAnimation(bool pause)
		{
			// Resets facing only when unlatched, so a latched player keeps facing the crate.
			if ((bool)animator)
			{
				animator.SetFloat("xVel", 0f);
				if (!playerMotor.latched)
				{
					rot.y = 0f;
					skinRoot.transform.eulerAngles = rot;
				}
				UpdateHatOrientation();
			}
		}

		public override void ClearAnimation()
		{
			if ((bool)animator && animator.isActiveAndEnabled)
			{
				animator.SetFloat("xVel", 0f);
				animator.SetFloat("yVel", 0f);
				// Snaps the base layer back to the named state and drops the latch layer's weight
				// to zero at once, unlike the gradual blend in UpdateAnimation.
				animator.Play("Base Layer.Horizontal 0");
				animator.SetLayerWeight(1, 0f);
				rot.y = 0f;
				skinRoot.transform.eulerAngles = rot;
				UpdateHatOrientation();
			}
		}

		public override void SetDepth(float value)
		{
			flattenMat.SetFloat("_Depth", value);
		}

		public override void SetColorLayer(float r)
		{
			Color color = flattenMat.color;
			color.r = r;
			flattenMat.color = color;
		}

		public override void HideVisual(bool value)
		{
			skinnedMesh.enabled = !value;
		}

		public override void SetSkinEnabled(bool value)
		{
			animator.enabled = value;
			skinnedMesh.enabled = value;
		}

		public void UpdateHatOrientation()
		{
			// forward.x is the sine of the yaw, so a value below 0.9 means within about 64 degrees
			// of yaw 0, which shows the front hat.
			if (Mathf.Abs(skinRoot.transform.TransformDirection(Vector3.forward).x) < 0.9f)
			{
				hatFront.enabled = true;
				hatSide.enabled = false;
			}
			else
			{
				hatFront.enabled = false;
				hatSide.enabled = true;
			}
		}

		public override void WearHat(int index)
		{
			// The index must be valid for both hat arrays.
			hatFront.sprite = hatFronts[index];
			hatSide.sprite = hatSides[index];
		}

		public override Sprite GetHatSprite(int index)
		{
			return hatSides[index];
		}

		public override void UpdateAudio()
		{
			float distance = 0f;
			if (playerMotor.grounded)
			{
				// Distance per frame is 1% of horizontal speed, not scaled by frame time, and is
				// zero in the air.
				distance = Mathf.Abs(playerMotor.velocity.x * 0.01f);
			}
			// Maps lastDirection.x from [-latchDir, latchDir] to [0,1]. With latchDir 1, a
			// direction of +1 gives 1 (pull stride 1.05) and -1 gives 0 (push stride 1.3).
			float pushPullDirection = Map(playerMotor.lastDirection.x, -1f * playerMotor.latchDir, 1f * playerMotor.latchDir, 0f, 1f);
			float stride_Current = (!playerMotor.latched) ? stride : ((pushPullDirection == 1f) ? stride_Crate_Pull : stride_Crate_Push);
			// A stride change restarts the count, so steps are never measured against a mix of
			// strides.
			if (stride_Current != stride_Prev)
			{
				accumulatedDistance = 0f;
				steps = 0f;
			}
			stride_Prev = stride_Current;
			// The first movement from rest plays a step at once.
			if (distance != 0f && accumulatedDistance == 0f)
			{
				ContentManager_Audio.SetEvent("Player_Step", true);
			}
			accumulatedDistance += distance;
			// For example, speed 6 adds 0.06 per frame. With stride 1.7 the next step plays on the
			// 29th frame, when floor(1.74/1.7) reaches 1.
			float next = Mathf.Floor(accumulatedDistance / stride_Current);
			// At most one step sound per frame; if steps fall behind, they catch up over later
			// frames.
			if (next > steps)
			{
				ContentManager_Audio.SetEvent("Player_Step", true);
				steps += 1f;
			}
			// Stopping resets the counters, so the next start plays a step right away.
			if (distance == 0f && accumulatedDistance != 0f)
			{
				steps = 0f;
				accumulatedDistance = 0f;
			}
			if (playerMotor.lastFrameGrounded && !playerMotor.grounded && playerMotor.velocity.y > 0f)
			{
				ContentManager_Audio.SetEvent("Player_Jump", true);
			}
			if (!playerMotor.grounded && playerMotor.velocity.y < 0f && playerMotor.lastFrameYvel >= 0f)
			{
				ContentManager_Audio.SetEvent("Player_Falling", true);
			}
			// The falling sound stops on landing, or when vertical velocity turns from falling to
			// rising in the air.
			if ((!playerMotor.lastFrameGrounded && playerMotor.grounded) || (!playerMotor.grounded && playerMotor.velocity.y > 0f && playerMotor.lastFrameYvel < 0f))
			{
				ContentManager_Audio.SetEvent("Player_Falling", false);
			}
			if (!playerMotor.lastFrameGrounded && playerMotor.grounded)
			{
				ContentManager_Audio.SetEvent("Player_Landing", true);
			}
		}

		public override void UpdateAnimation()
		{
			float horizontal = playerMotor.HorizontalAnim();
			UpdateHatOrientation();
			// Same mapping as in UpdateAudio, approached at 5 units per second, so a full swap
			// takes 0.2 s.
			pushPull = Mathf.MoveTowards(pushPull, Map(playerMotor.lastDirection.x, -1f * playerMotor.latchDir, 1f * playerMotor.latchDir, 0f, 1f), PUSHPULL_SMOOTH * Time.deltaTime);
			animator.SetFloat("Direction", pushPull);
			latched = Mathf.MoveTowards(latched, playerMotor.latched ? 1f : 0f, LATCHED_SMOOTH * Time.deltaTime);
			animator.SetLayerWeight(1, latched);
			// The Pickup trigger is read directly from the Q key, not from Hands.
			if (Input.GetKeyDown(KeyCode.Q))
			{
				animator.SetTrigger("Pickup");
			}
			animator.SetFloat("xVel", Mathf.Abs(horizontal));
			animator.SetFloat("yVel", playerMotor.velocity.y);
			animator.SetBool("Grounded", playerMotor.grounded);
			animator.SetBool("LastFrameGrounded", playerMotor.lastFrameGrounded);
			if (!playerMotor.lastFrameGrounded && playerMotor.grounded)
			{
				// Landing softness: a lastFrameYvel of -7 gives 0.5, -14 or faster gives 0, and
				// exactly 0 gives 0.
				float value = (playerMotor.lastFrameYvel == 0f) ? 0f : (1f - Mathf.Clamp01(Mathf.Abs(playerMotor.lastFrameYvel) / 14f));
				animator.SetFloat("yLandVel", value);
			}
			if (!playerMotor.latched)
			{
				if (Mathf.Abs(horizontal) < 0.001f)
				{
					// When idle with something held, latched or attached, the skin keeps its
					// current facing.
					if (Hands.IsEmpty)
					{
						FaceForward();
					}
				}
				else if (Mathf.Sign(horizontal) == 1f)
				{
					FaceRight();
				}
				else
				{
					FaceLeft();
				}
			}
			else if (Mathf.Sign(playerMotor.latchDir) == 1f)
			{
				// A positive latch direction faces left and a negative one faces right; zero
				// counts as positive.
				FaceLeft();
			}
			else
			{
				FaceRight();
			}
		}

		public void FaceForward()
		{
			// Turns at most 900 degrees per second toward the target and keeps the other axes.
			if (skinRoot.transform.eulerAngles.y != 0f)
			{
				rot = skinRoot.transform.eulerAngles;
				rot.y = Mathf.MoveTowardsAngle(rot.y, 0f, ANGLE_PER_SECOND * Time.deltaTime);
				skinRoot.transform.eulerAngles = rot;
			}
		}

		public void FaceRight()
		{
			if (skinRoot.transform.eulerAngles.y != 90f)
			{
				rot = skinRoot.transform.eulerAngles;
				rot.y = Mathf.MoveTowardsAngle(rot.y, 90f, ANGLE_PER_SECOND * Time.deltaTime);
				skinRoot.transform.eulerAngles = rot;
			}
		}

		public void FaceLeft()
		{
			// eulerAngles.y reads back in 0-360, and MoveTowardsAngle takes the shorter way
			// around, so -90 and 270 are reached as the same heading.
			if (skinRoot.transform.eulerAngles.y != -90f)
			{
				rot = skinRoot.transform.eulerAngles;
				rot.y = Mathf.MoveTowardsAngle(rot.y, -90f, ANGLE_PER_SECOND * Time.deltaTime);
				skinRoot.transform.eulerAngles = rot;
			}
		}

		private float Map(float s, float a1, float a2, float b1, float b2)
		{
			// Linear remap of s from [a1,a2] to [b1,b2]; for example, 0 in [-1,1] mapped to [0,1]
			// gives 0.5.
			return b1 + (s - a1) * (b2 - b1) / (a2 - a1);
		}
	}
}
