/*
 * Drives a single 2D box-shaped player. Each simulation step it casts rows of rays in four
 * directions, picks the nearest blocking surface on each side and clips the intended motion so the
 * body stops at surfaces or rides on moving ones. Static wrappers reach the one `instance` set in
 * Awake, so Awake must run before any of them. UpdateSimulation runs UpdateSim. Outside a portal
 * that calls DetectSurroundings, UpdateJump and UpdateMotorNew (which calls ModifyVelocity and
 * then Crush) and moves the transform; inside a portal UpdatePortal moves the player along a curve
 * instead. Each step stores the last two positions in previousState/currentState, and
 * DisplayLerpedState blends between them and sends the accumulated cameraDelta to the camera.
 */
using System.Linq;
using System;
using UnityEngine;
namespace AlriVex
{
	public class PlayerMotorBest : MonoBehaviour 
	{
		/// <summary>
		/// Bound for velocity.y in UpdateMotorNew. The clamp runs before gravity is added, so the
		/// value going into collision can pass it by one gravity step.
		/// </summary>
		public const float VELOCITY_MAX_Y = 60;
		public const float LATCH_DISTANCE = 0.645f;
		/// <summary>
		/// Added to every depth this class passes to the skin's SetDepth.
		/// </summary>
		public const float DEPTH_OFFSET = -0.2f;

		/// <summary>
		/// Added to the horizontal input wherever input is read: motor, crate push, portal transit
		/// and HorizontalAnim.
		/// </summary>
		[Range(-1,1)]public float overrideDirection;
		/// <summary>
		/// Consumed by UpdateJump, which calls Jump(15) and so forces a jump in the same step.
		/// </summary>
		public bool overrideJump;
		/// <summary>
		/// When set, UpdateSim returns at once, and Update neither animates nor records jump
		/// presses.
		/// </summary>
		public bool disableMovement;
		BoxCollider2D triggerCollider;

		/// <summary>
		/// Units per second. The motor treats one step as 0.01 of it and stores the clipped result
		/// back divided by 0.01.
		/// </summary>
		public Vector2 velocity;
		/// <summary>
		/// Only y is read. A nonzero value makes UpdateJump jump with that force at once, skipping
		/// the ground and ghost checks.
		/// </summary>
		public Vector2 reserveVelocity;
		/// <summary>
		/// Extra per-step displacement from moving surfaces and from recentering in Crush.
		/// ModifyVelocity resets it each step, and it is added on top of the velocity displacement.
		/// </summary>
		public Vector2 objectsDelta;
		public bool grounded;
		/// <summary>
		/// Set to Time.time by ModifyVelocity when grounded goes from true to false. The ghost-jump
		/// window is measured from it.
		/// </summary>
		public float leftGroundTime;
		/// <summary>
		/// Set to Time.time by ModifyVelocity when grounded goes from false to true.
		/// </summary>
		public float landedGroundTime;
		public bool lastFrameGrounded;
		public float lastFrameYvel;
		public Vector3 lastDirection = Vector3.forward;
		public float jumpForce;
		/// <summary>
		/// Seconds after a midair press during which touching ground still triggers the jump.
		/// </summary>
		public float jumpBuffer;
		/// <summary>
		/// Seconds after leaving ground during which a falling player can still jump.
		/// </summary>
		public float jumpGhostTime;
		/// <summary>
		/// -1 means no buffered press. JumpInternal resets it to -1.
		/// </summary>
		float jumpPressedTime = -1;
		/// <summary>
		/// True only in the step in which JumpInternal ran.
		/// </summary>
		public bool didJump;
		/// <summary>
		/// Set by a jump. It stays set until jumpGhostTime has passed since leaving ground, and
		/// while set a press is only buffered, so no second jump fits inside the ghost window.
		/// </summary>
		public bool jump;


		/// <summary>
		/// Position after the latest step. Move and SetPosition also write it so that
		/// RestoreFixedUpdateState does not undo their teleport.
		/// </summary>
		Vector3 currentState;
		Vector3 previousState;

		/// <summary>
		/// Derived in UpdatePlayerSize from the radii and raycastGap; not meant to be set by hand.
		/// </summary>
		public int rayCountH;
		public int rayCountV;
		public float heightRadius;
		public float widthRadius;
		/// <summary>
		/// Inset applied to the outermost ray origins on each side, so they start inside the box
		/// edge.
		/// </summary>
		public float skinThreshold;
		public float rayDetectionDistance = 1;
		public float raycastGap = 0.18f;
		/// <summary>
		/// Up and down hits are indexed by column across the width; left and right by row across
		/// the height.
		/// </summary>
		public RayHit[] rayHits_U;
		public RayHit[] rayHits_D;
		public RayHit[] rayHits_L;
		public RayHit[] rayHits_R;
		/// <summary>
		/// Size 2, so each RaycastNonAlloc reports at most two hits.
		/// </summary>
		public RaycastHit2D[] tempHits =  new RaycastHit2D[2];

		/// <summary>
		/// Index of the ray whose surface was chosen on that side this step; -1 means none.
		/// ClearSurroundings resets all four.
		/// </summary>
		public int closestSurIndxL = -1;
		public int closestSurIndxR = -1;
		public int closestSurIndxU = -1;
		public int closestSurIndxD = -1;

		public LayerMask raycastMask;
		
		public bool latched;
		Movable latchedProp;
		/// <summary>
		/// +1 when the player is right of the prop's x + 0.5, -1 when left; Mathf.Sign gives +1 at
		/// exactly 0.
		/// </summary>
		public float latchDir = 1;
		float latchPropDelta;

		/// <summary>
		/// Every static member dereferences this without a null check, except Move, MoveSpeed and
		/// GetPlayerSkin.
		/// </summary>
		public static PlayerMotorBest instance;
        Player_Skin playerSkin_Current;
		bool inPortal;

		/// <summary>
		/// Length at each end of a portal transit over which the transform itself is walked along
		/// the open direction.
		/// </summary>
		public float walkLength = 0.125f;
		public Portal portalA;
		public Portal portalB;
		float initialSpeed;
		float maxSpeed;
		Transform transA;
		Transform transB;
		Vector3 offsetA;
		Vector3 offsetB;
		Vector3 direction;
		public float percentLastFrame;
		public AnimationCurve moveCurve;
		/// <summary>
		/// Transit fraction, progress / length. Camera offset and rotation are applied in
		/// proportion to it.
		/// </summary>
		public static float percent;
		public BezierCurve bezierCurve;
		public float progress;
		public float length;
		/// <summary>
		/// Total camera offset and rotation for a transit. They are applied gradually as percent
		/// grows, and ExitPortalInternal zeroes them.
		/// </summary>
		Vector3 camOffset;
		Vector3 camRot;
		Vector3 lastUpdatedPos;
		public int frameCountSim;
		/// <summary>
		/// Share of camOffset/camRot already applied, so each step sends only the difference.
		/// </summary>
		public static Vector3 lastCamRot;
		public static Vector3 lastCamOffset;

		/// <summary>
		/// Carries a press from the per-frame Update to the next UpdateJump, which clears it.
		/// </summary>
		public bool jumpButtonPressed;
		/// <summary>
		/// Current multipliers for left and right input, eased toward the targets by GetHInput.
		/// </summary>
		float inputLeft = 1;
		float inputRight = 1;
		public float inputLeftTarget = 1;
		public float inputRightTarget = 1;
		/// <summary>
		/// Lerp factor per GetHInput call: 0.5 halves the remaining gap each step.
		/// </summary>
		public float inputDamp = 0.5f;
		/// <summary>
		/// Sums motion over one or more simulation steps until DisplayLerpedState sends it to the
		/// camera and zeroes it.
		/// </summary>
		public static Vector3 cameraDelta;
		/// <summary>
		/// Set from the skin in SetPlayerSkin. It scales input into velocity.x and normalises
		/// velocity in HorizontalAnim.
		/// </summary>
		public static float moveSpeed = 0;

		#region initialize
		public void Awake()
		{
			instance = this;
			triggerCollider = GetComponent<BoxCollider2D>();
			
			UpdatePlayerSize();
		}

		/// <summary>
		/// Recomputes ray counts as floor(diameter / gap) + 1 and replaces every RayHit array with
		/// fresh objects, discarding last step's hits. Example: widthRadius 0.26, gap 0.18 gives
		/// 0.52 / 0.18 = 2.88, so 3 rays per row. Crush calls it whenever a radius changes.
		/// </summary>
		public void UpdatePlayerSize()
		{
			rayCountH = (int)((widthRadius * 2) / raycastGap) + 1;
			rayCountV = (int)((heightRadius * 2) / raycastGap) + 1;

			rayHits_D = new RayHit[rayCountH];
			for(int i = 0; i < rayHits_D.Length; i++) rayHits_D[i] = new RayHit();

			rayHits_U = new RayHit[rayCountH];
			for(int i = 0; i < rayHits_U.Length; i++) rayHits_U[i] = new RayHit();

			rayHits_L = new RayHit[rayCountV];
			for(int i = 0; i < rayHits_L.Length; i++) rayHits_L[i] = new RayHit();

			rayHits_R = new RayHit[rayCountV];
			for(int i = 0; i < rayHits_R.Length; i++) rayHits_R[i] = new RayHit();
		}
		#endregion
		#region Get/Set Public
		public static bool InPortal
        {
            get { return instance.inPortal; }
        }

        

		public static float TriggerRadiusX
		{
			get
			{
				return instance.triggerCollider.size.x * 0.5f;
			}
		}
		public static float TriggerRadiusY
		{
			get
			{
				return instance.triggerCollider.size.y * 0.5f;
			}
		}

        public static Vector2 Size
		{
			get
			{
				return new Vector2(instance.widthRadius * 2, instance.heightRadius * 2);
			}
		}
		public static Transform Transform
		{
			get
			{
				return instance.transform;
			}
		}

		/// <summary>
		/// Object id of the first hit on the chosen ceiling ray, or -1 when nothing above counts.
		/// </summary>
		public static int ClosestToHeadInstanceID()
		{
			if(instance.closestSurIndxU != -1)
				return instance.rayHits_U[instance.closestSurIndxU].instanceID;
			return -1;
		}

		public static int ClosestToFeetInstanceID_Any()
		{
			if(instance.closestSurIndxD != -1)
				return instance.rayHits_D[instance.closestSurIndxD].instanceID;
			return -1;
		}

		/// <summary>
		/// True when ground was found and the first hits of both outermost down rays belong to the
		/// given object.
		/// </summary>
		public static bool FeetTouching_Both(int instanceID)
		{
			if(instance.closestSurIndxD != -1 
				&& instance.rayHits_D[0].instanceID == instanceID 
				&& instance.rayHits_D[instance.rayHits_D.Length - 1].instanceID == instanceID)
				return true;
			return false;
		}

		/// <summary>
		/// False without ground. Otherwise it fails only if some down ray hit a different object
		/// first; rays that hit nothing do not count against it.
		/// </summary>
		public static bool FeetTouching_Only(int instanceID)
		{
			if(instance.closestSurIndxD == -1) return false;

			for(int i = 0; i < instance.rayHits_D.Length; i++)
			{
				RayHit hit = instance.rayHits_D[i];
				if(hit.hitSomething && hit.instanceID != instanceID)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Needs strictly more than half the down rays. Example: 3 rays gives floor(1.5) = 1, so 2
		/// matching rays are required.
		/// </summary>
		public static bool FeetMostlyTouching(int instanceID)
		{
			if(instance.closestSurIndxD == -1) return false;

			int count = 0;
			for(int i = 0; i < instance.rayHits_D.Length; i++)
			{
				RayHit hit = instance.rayHits_D[i];
				if(hit.hitSomething && hit.instanceID == instanceID)
					count++;
			}

			if(count > Mathf.FloorToInt(instance.rayHits_D.Length * 0.5f))
				return true;
			return false;
		}

		/// <summary>
		/// Console helper that shifts the player and syncs currentState. It needs a skin, since it
		/// sets the skin depth.
		/// </summary>
		[ConsoleCommand("Player_Move")]
		public static void Move(float x, float y, float z)
		{
			if(instance == null) return;
			Vector3 offset = new Vector3(x,y,z);
			instance.transform.position += offset;
			instance.currentState = instance.transform.position;
			instance.playerSkin_Current.SetDepth(instance.transform.position.z + DEPTH_OFFSET);
		}
		/// <summary>
		/// Forces z to 0 before placing the player. Only currentState is updated, so the next
		/// interpolation may start from the old previousState.
		/// </summary>
		public static void SetPosition(Vector3 pos)
		{
			pos.z = 0;
			instance.transform.position = pos;
			instance.currentState = pos;
			instance.playerSkin_Current.SetDepth(pos.z + DEPTH_OFFSET);
		}
		public static void SetParent(Transform parent)
		{
			instance.transform.parent = parent;
		}
		/// <summary>
		/// Stores the force for the next UpdateJump rather than jumping now; a force of 0 does
		/// nothing.
		/// </summary>
		[ConsoleCommand("Player_Jump")]
		public static void Jump(float force)
		{
			instance.reserveVelocity.y = force;
		}
		[ConsoleCommand("Player_JumpForce_Set")]
		public static void JumpForce_Set(float force)
		{
			instance.jumpForce = force;
		}
		public static bool IsGrounded()
		{
			return instance.grounded;
		}
		public static Vector2 GetPosition()
		{
			return instance.transform.position;
		}
		public static Vector3 GetPosition3()
		{
			return instance.transform.position;
		}
		/// <summary>
		/// Player position converted through the current level's sign group.
		/// </summary>
		public static Vector3 GetPosition_Quad()
		{
            return LevelImproved.currentSignGroup.GetPosition(instance.transform.position);
		}
		public static bool IsUserMovementDisabled()
		{
			return instance.disableMovement;
		}
		public static void ClearVelocity()
		{
			instance.velocity = Vector2.zero;
			instance.reserveVelocity = Vector2.zero;
		}

		public static void ClearAnimations()
		{
			if(instance.playerSkin_Current)
				instance.playerSkin_Current.ClearAnimation();
		}

		/// <summary>
		/// Also pauses or resumes the skin's animation with the same flag.
		/// </summary>
		public static void DisableMovement(bool value = true)
		{
			instance.disableMovement = value;

			if(instance.playerSkin_Current)
				instance.playerSkin_Current.PauseAnimation(value);
		}
		/// <summary>
		/// Only the targets change; GetHInput eases the actual multipliers over several steps.
		/// While latched, CrateVelocity overwrites these targets each step.
		/// </summary>
		public static void LowerMoveSpeed()
		{
			instance.inputLeftTarget = 0.5f;
			instance.inputRightTarget = 0.5f;
		}
		public static void RestoreMoveSpeed()
		{
			instance.inputLeftTarget = 1;
			instance.inputRightTarget = 1;
		}
		[ConsoleCommand("Player_HasSkin")]
		public static bool HasSkin()
        {
			return instance.playerSkin_Current != null;
        }
		/// <summary>
		/// Falls back to the male type when no skin is attached.
		/// </summary>
		public static Player_SkinType SkinType()
		{
			if(instance.playerSkin_Current)
				return instance.playerSkin_Current.skinType;
			else return Player_SkinType.PlayerSkin_Male;
		}

		public static float MoveSpeed()
        {
			if(!instance) return 0;

			return instance.playerSkin_Current.MoveSpeed;
        }
		#endregion
		#region Get/Set Internal
		public void SetDepth(float depth)
		{
			playerSkin_Current.SetDepth(depth + DEPTH_OFFSET);
		}
		public static void HideVisual(bool value)
        {
			instance.playerSkin_Current.HideVisual(value);
        }
		/// <summary>
		/// Uses the skin's attach point when one exists, otherwise the player's own transform.
		/// </summary>
		public static Transform GetAttachPoint()
		{
			Transform att = null;
			if(instance.playerSkin_Current)
				att = instance.playerSkin_Current.AttachPoint;

			if(att == null)
                att = instance.transform;

			return att;
		}
		public static Player_Skin GetPlayerSkin()
		{
			if(instance && instance.playerSkin_Current)
				return instance.playerSkin_Current;
			else return null;
		}
		/// <summary>
		/// Takes a skin from the Resource pool, disables the current skin and returns it to the
		/// pool, then wires the new one to this motor and copies its MoveSpeed into the static
		/// moveSpeed.
		/// </summary>
		public static void SetPlayerSkin(Player_SkinType skinType, bool hideVisual = false)
		{
			Player_Skin skin = Resource.TakePlayerSkin(skinType);

			if(skin == null)
				Debug.LogError("Skin passed in is null!");

			if(instance.playerSkin_Current)
			{
				instance.playerSkin_Current.SetSkinEnabled(false);
				Resource.FreePlayerSkin(instance.playerSkin_Current);
			}

			instance.playerSkin_Current = skin;
			instance.playerSkin_Current.SetPlayerController(instance);
			instance.playerSkin_Current.SetSkinEnabled(true);
			instance.playerSkin_Current.HideVisual(hideVisual);
			moveSpeed = instance.playerSkin_Current.MoveSpeed;

			// SetParent keeps world position by default, so the skin's old local position is saved
			// and restored to keep its offset from the player.
			Vector3 lastPos = instance.playerSkin_Current.transform.localPosition;

			instance.playerSkin_Current.transform.SetParent(instance.transform);
			instance.playerSkin_Current.transform.localPosition = lastPos;
		}

		public static void SetSkinColorLayer(float r)
		{
			instance.playerSkin_Current.SetColorLayer(r);
		}
		public static void EnterPortal(Portal A, Portal B)
		{
			instance.EnterPortalInternal(A,B);
		}
		public static void ExitPortal(float t)
		{
			instance.ExitPortalInternal(t);
		}

		/// <summary>
		/// Sets up a transit from A to B. It clears detections, places the two curve endpoints just
		/// outside the trigger on each portal, disables the trigger collider, derives
		/// length/progress/percent from the player's position, prepares camera deltas, builds the
		/// curve and sets speeds.
		/// </summary>
		void EnterPortalInternal(Portal A, Portal B)
		{
			ClearSurroundings();

			SignGroup signGroupA = A.levelImproved.GetSignGroup((A.info.parent.Value));
			Vector3 colliderPos = signGroupA.GetPosition(this.transform.position);
			if(A.GetOpenDirection.x != 0)
			{
				// Both offsets are pushed out by the half trigger width plus 0.1 in quad scale,
				// with opposite signs. Example: open x = 1, radius 0.3, scale 1 gives base -0.4,
				// so offsetA.x = 0.4 and offsetB.x = -0.4.
				offsetA.x = offsetB.x = -(TriggerRadiusX + 0.1f) * GameManager.scaleToQuad;
				offsetA.x *= -A.GetOpenDirection.x;
				offsetB.x *= A.GetOpenDirection.x;

				offsetA.y = -0.009f;
				offsetB.y = -0.009f;
			} 
			else if(A.GetOpenDirection.y != 0)
			{
				offsetA.y = offsetB.y = -(TriggerRadiusY + 0.1f) * GameManager.scaleToQuad;
				offsetA.y *= -A.GetOpenDirection.y;
				offsetB.y *= A.GetOpenDirection.y;

				// For a vertical opening the A end keeps the player's lateral position relative to
				// A's curve point, and the B end is centred.
				var localOffset = A.curvePoint.transform.InverseTransformDirection((colliderPos - A.curvePoint.transform.position));
				offsetA.x = localOffset.x;
				offsetB.x = 0;
			}

			transA = A.curvePoint.transform;
			transB = B.curvePoint.transform;

			portalA = A;
			portalB = B;
			velocity = Vector2.zero;
			inPortal = true;
			PuzzleMode.EnabledSoft = false;
			Hands.EnteringPortal(portalB.GetOpenDirection);
			
			triggerCollider.enabled = false;
			
			// progress is measured straight from PointA to the player, before the curve is
			// rebuilt, so percent starts at that fraction of the straight span.
			length = (PointB - PointA).magnitude;
			direction = -portalA.GetOpenDirection;
			progress = (colliderPos - PointA).magnitude;
			percent =  progress/length;
			percentLastFrame = percent;

			if(portalA && portalB)
			{
				// camRot/camOffset are set only when both sign groups use a camera config;
				// otherwise they keep their previous values, zero after an exit.
				var portalInfoA = portalA.levelImproved.GetSignGroup((portalA.info.parent.Value)).CameraConfig;
				var portalInfoB = portalB.levelImproved.GetSignGroup((portalB.info.parent.Value)).CameraConfig;
				Vector3 offset = CameraFollow.instance.GetActualOffset(transform.position);

				if(portalInfoA.useConfig && portalInfoB.useConfig)
				{
					camRot = portalInfoB.rot - portalInfoA.rot;
					camOffset = offset - portalInfoB.offset;
				}
			}

			lastCamOffset = Vector3.zero;
			lastCamRot = Vector3.zero;

			UpdateCurvePositions();
			// The first UpdatePortal delta is measured from the curve's start point.
			lastUpdatedPos = GetSplinePositionNew(0);
			
			initialSpeed = playerSkin_Current.MoveSpeed * GameManager.scaleToQuad;
			// Normal portals top out at 10 extra speed; other modes use the spline's speed. Both
			// are scaled to quad units.
			maxSpeed = (portalA.GetPortalMode() == Portal.PortalMode.normal)? 10 : portalA.Spline.speed;
			maxSpeed *= GameManager.scaleToQuad;
		}

		/// <summary>
		/// Undoes the transit state and passes the final percent, 0 or below or 1 or above, to
		/// portal A.
		/// </summary>
		public void ExitPortalInternal(float t)
		{
			camOffset = Vector3.zero;
			camRot = Vector3.zero;
			inPortal = false;
			PuzzleMode.EnabledSoft = true;
			instance.triggerCollider.enabled = true;

			Hands.ExitingPortal(portalB.GetOpenDirection);
			portalA.FinishTransit(t);
		}

		/// <summary>
		/// Recomputed on every access from the portal's curve point, so endpoints follow a moving
		/// portal.
		/// </summary>
		public Vector3 PointA
		{
			get
			{
				return transA.TransformPoint(offsetA);
			}
		}
		public Vector3 PointB
		{
			get
			{
				return transB.TransformPoint(offsetB);
			}
		}

		/// <summary>
		/// In normal mode it builds a cubic Bezier whose inner points sit halfway along the open
		/// axis. Example: direction (1,0), start (0,0), end (4,2) gives offset (4,0), points (2,0)
		/// and (2,2), so the curve leaves and arrives horizontally. Other modes rewrite the
		/// spline's end control points in spline space, swapped when the direction sum is negative.
		/// </summary>
		void UpdateCurvePositions()
		{
			var start = PointA;
			var end = PointB;

			if(portalA.mode == Portal.PortalMode.normal)
			{
				Vector3 offset = new Vector3((end.x - start.x) * Mathf.Abs(direction.x), (end.y - start.y) * Mathf.Abs(direction.y));

				instance.bezierCurve.points[0] = start;
				instance.bezierCurve.points[1] = new Vector3(start.x + offset.x * 0.5f, start.y + offset.y * 0.5f, start.z);
				instance.bezierCurve.points[2] = new Vector3(end.x - offset.x * 0.5f, end.y - offset.y * 0.5f,end.z);
				instance.bezierCurve.points[3] = end;
			}
			else 
			{
				BezierSpline spline = portalA.Spline;
				if(Mathf.Sign(direction.x + direction.y) == -1)
				{
					var temp = start;
					start = end;
					end = temp;
				}

				spline.SetControlPoint(0, spline.transform.InverseTransformPoint(start));
				spline.SetControlPoint(spline.ControlPointCount - 1, spline.transform.InverseTransformPoint(end));
			}
		}

		/// <summary>
		/// A preconnected spline is sampled reversed when the direction sum is negative, matching
		/// the swap in UpdateCurvePositions, so percent 0 is always A's end.
		/// </summary>
		Vector3 GetSplinePositionNew(float percent)
		{
			Vector3 result;
			if(portalA.GetPortalMode() == Portal.PortalMode.preConnnected)
			{
				result = portalA.Spline.GetPoint(Mathf.Sign(direction.x + direction.y) == 1 ? percent : Mathf.Clamp01(1 - percent));
			}
			else
			{
				result = instance.bezierCurve.GetPoint(percent);
			}

			return result;
		}

		/// <summary>
		/// In a portal, raw input times |direction.x|, which is zero for a vertical opening;
		/// otherwise velocity normalised by moveSpeed.
		/// </summary>
		public float HorizontalAnim()
		{
			if(inPortal)
			{
				return (InputManager.GetAxis("Move Horizontal") + overrideDirection) * Mathf.Abs(direction.x);
			}
			else
			{
				return velocity.x/moveSpeed;
			}
		}

		/// <summary>
		/// Advances one transit step and returns how far the curve point moved, which UpdateSim
		/// adds to cameraDelta. Speed grows with moveCurve at last step's percent.
		/// </summary>
		public Vector3 UpdatePortal()
		{
			Debug.DrawLine(PointB, PointA, Color.red);
			UpdateCurvePositions();
			float speed = initialSpeed + moveCurve.Evaluate(percentLastFrame) * maxSpeed;
			float inputDir = (InputManager.GetAxis("Move Horizontal") * Mathf.Abs(direction.x) 
									+ InputManager.GetAxis("Move Vertical") * Mathf.Abs(direction.y) + overrideDirection);
			
			// Input along the open axis, signed by direction.x + direction.y, moves progress
			// forward or back; 0.010 is the step. Example: sign +1, input 1, speed 5 adds 0.05,
			// clamped to [0, length].
			progress += (direction.x + direction.y) * inputDir * speed * 0.010f;
			progress = Mathf.Clamp(progress, 0,length);

			percent = progress / length;

			Vector3 currentValue = GetSplinePositionNew(Mathf.Clamp01(percent));
			portalA.SetTransitionPercentage(Mathf.Clamp01(percent));

			// Within walkLength of either end the transform walks in a straight line out of A or
			// into B, converted back through that portal's sign group; between those ends the
			// transform stays put.
			if(progress < walkLength && progress > 0)
			{
				SignGroup sgA = portalA.levelImproved.GetSignGroup((portalA.info.parent.Value));
				float percTransit = progress/walkLength;
				Vector3 vA = Vector3.Lerp(PointA, PointA + transA.TransformDirection(direction * walkLength), percTransit);
				SetPosition(sgA.GetPositionInverse(vA));
			}
			else if(progress > (length - walkLength) && progress < length)
			{
				SignGroup sgB = portalB.levelImproved.GetSignGroup((portalB.info.parent.Value));
				float percTransit = (progress - (length - walkLength))/walkLength;
				Vector3 vB = Vector3.Lerp(PointB - transB.TransformDirection(direction * walkLength), PointB, percTransit);
				SetPosition(sgB.GetPositionInverse(vB));

				portalB.DirtyTime = 1;
			}
			
			// Reaching either end exits. The same step then also runs the normal motor in
			// UpdateSim, because inPortal is already false.
			if(percent >= 1 || percent <= 0)
				ExitPortal(percent);

			percentLastFrame = percent;

			Vector3 deltaPos = currentValue - lastUpdatedPos;
			lastUpdatedPos = currentValue;

			return deltaPos;
		}
		#endregion
		/// <summary>
		/// Only CrateVelocity and UnlatchToCrate write this, both setting it to 0.
		/// </summary>
		public static float GetLatchedPropDelta()
		{
			return instance.latchPropDelta;
		}
		/// <summary>
		/// Stops horizontal velocity so the push starts from rest; from then on the motor takes x
		/// from CrateVelocity.
		/// </summary>
		public static void LatchedToCrate(Movable prop)
		{
			instance.latched = true;
			instance.latchedProp = prop;
			instance.latchDir = Mathf.Sign(instance.transform.position.x - (prop.transform.position.x + 0.5f));
			instance.velocity.x = 0;
		}

		public static void UnlatchToCrate()
		{
			instance.latched = false;
			instance.latchedProp = null;
			instance.latchPropDelta = 0;
		}

		public static void UpdateSimulation()
		{
			instance.UpdateSim();
		}
		/// <summary>
		/// Puts the transform back at the last simulated position, undoing the blend that
		/// DisplayLerpedState applied.
		/// </summary>
		public static void RestoreFixedUpdateState()
		{
			instance.transform.position = instance.currentState;
			if(GameManager.GetGameState() == GameState.SceneTransition) return;
		}

		/// <summary>
		/// Per-frame work only: animation, plus recording a jump press when movement is enabled,
		/// the player is outside a portal and the skin allows jumping.
		/// </summary>
		public void Update()
		{
			if(GameManager.GetGameState() == GameState.SceneTransition) return;
			if(!disableMovement)
				playerSkin_Current.UpdateAnimation();
			
			if(!disableMovement && !inPortal && InputManager.GetButtonDown("Jump") && playerSkin_Current.CanJump)
			{
				jumpButtonPressed = true;
			}
		}

		/// <summary>
		/// One fixed step. Outside a portal the order matters: last-frame snapshots, then ray
		/// detection, jump, then motion built from those detections.
		/// </summary>
		void UpdateSim()
		{
			if(disableMovement) return;
			frameCountSim++;
			if(inPortal)
			{
				cameraDelta += UpdatePortal();
				// The camera offset follows percent; only the change since the last step is added.
				Vector3 currentCamOffset = instance.camOffset * percent;
				cameraDelta += currentCamOffset - lastCamOffset;
				lastCamOffset = currentCamOffset;
			}
			if(!InPortal)
			{
				lastFrameGrounded = grounded;
				lastFrameYvel = velocity.y;
				DetectSurroundings();
				UpdateJump();
				Vector3 dX = UpdateMotorNew();
				cameraDelta += dX;
				transform.position += dX;
			}

			// Shifts the two stored positions that DisplayLerpedState blends between.
			previousState = currentState;
			currentState = transform.position;

			if(!disableMovement && !InPortal)
				playerSkin_Current.UpdateAudio();
		}

		/// <summary>
		/// Blends previousState to currentState by alpha, so 0 shows the older step and 1 the
		/// newer. It does nothing when no step ran since the last call. Outside a portal the camera
		/// delta is scaled by quad scale and the sign group's scale; in a portal it is sent as is,
		/// together with the proportional rotation.
		/// </summary>
		public static void DisplayLerpedState(float alpha)
		{
			if(instance.frameCountSim == 0) return;
			instance.transform.position = Vector3.Lerp(instance.previousState, instance.currentState, alpha);
			if(instance.inPortal)
			{
				Vector3 rot = instance.camRot * percent;
				CameraFollow.Rotate(rot - lastCamRot);
				lastCamRot = rot;

				CameraFollow.Move(cameraDelta);
			}
			else
				CameraFollow.Move(cameraDelta * GameManager.scaleToQuad * LevelImproved.currentSignGroup.signGroupData.scale);
			
			instance.frameCountSim = 0;
			cameraDelta = Vector3.zero;
		}
		/// <summary>
		/// Order: override, then reserve force (immediate), then expiry of the jump flag after the
		/// ghost window, then the press (jump now when grounded or falling within the ghost window,
		/// otherwise buffer), then the buffered press on ground. Example: jumpBuffer 0.15, press
		/// midair at 2.00, grounded at 2.10, so it jumps; grounded at 2.20, it does not.
		/// </summary>
		public void UpdateJump()
		{
			if(!playerSkin_Current.CanJump) return;
			didJump = false;

			if(overrideJump)
			{
				Jump(15);
				overrideJump = false;
			}

			if(reserveVelocity.y != 0)
			{
				JumpInternal(reserveVelocity.y);
				reserveVelocity.y = 0;
				jump = false;
				return;
			}
			float currentGhostTime = (Time.time - leftGroundTime);
			if(jump && currentGhostTime > jumpGhostTime)
			{
				jump = false;
			}
			if(jumpButtonPressed)
			{
				jumpButtonPressed = false;
				if(!jump)
				{
					if(grounded || (currentGhostTime <= jumpGhostTime && velocity.y <= 0))
					{
						JumpInternal(jumpForce);
					}
					else
						jumpPressedTime = Time.time;
				}
				else
					jumpPressedTime = Time.time;
			}

			if(grounded && jumpPressedTime != -1)
			{
				if((Time.time - jumpPressedTime) <= jumpBuffer)
				{
					JumpInternal(jumpForce);
				}
			}
		}
		/// <summary>
		/// Same ghost test UpdateJump uses: within jumpGhostTime of leaving ground and not rising.
		/// </summary>
		public bool CanGhostJump()
		{
			float currentGhostTime = (Time.time - leftGroundTime);
			return (currentGhostTime <= jumpGhostTime && velocity.y <= 0);
		}

		void JumpInternal(float force)
		{
			velocity.y = force;
			jump = true;
			jumpPressedTime = -1;
			didJump = true;
		}

		/// <summary>
		/// Casts down and up from points spread across the width on the centre line, and left and
		/// right from points spread over the height. Example: widthRadius 0.26 with 3 rays gives x
		/// - 0.26, x and x + 0.26, the outer two moved inward by skinThreshold. Depth limits
		/// bracket the player's z by 1.
		/// </summary>
		void DetectSurroundings()
		{
			ClearSurroundings();

			for(int i = 0; i < rayCountH;i++)
			{
				Vector3 origin = new Vector3(transform.position.x - widthRadius + ((widthRadius * 2)/(rayCountH-1)) * i, transform.position.y, transform.position.z);
				if(i == 0)origin.x += skinThreshold;
				else if(i == rayCountH - 1)origin.x -= skinThreshold;
				
				#region Down
				{
					RayHit hitD = rayHits_D[i];
					hitD.hitCount = Physics2D.RaycastNonAlloc(origin, new Vector2(0,-1), tempHits, rayDetectionDistance, raycastMask,transform.position.z + 1, transform.position.z -1);
					
					if(hitD.hitCount > 0)
					{
						Debug.DrawRay(origin, new Vector2(0,-1)*tempHits[0].distance, Color.blue);
						// Taken from the first hit even if that hit is later skipped by its
						// collision flags.
						hitD.instanceID = tempHits[0].collider.gameObject.GetInstanceID();

						// Each down hit is skipped unless its object lets the player collide from
						// above. Accepted hits get distances, and the ray with the largest
						// upcoming distance, meaning the nearest or most overlapping surface,
						// wins.
						for(int ri = 0; ri < hitD.hitCount; ri++)
						{ 
							hitD.dynamicObject[ri] = PhysicsObjectManager.GetDynamicObject(tempHits[ri].collider.gameObject.GetInstanceID());
							hitD.staticObject[ri] = PhysicsObjectManager.GetStaticObject(tempHits[ri].collider.gameObject.GetInstanceID());

							//"ignore collisions"
							if(hitD.dynamicObject[ri] != null && !((hitD.dynamicObject[ri].collisionUp & PhysicsCat.player) == PhysicsCat.player)) 
								continue;

							if(hitD.staticObject[ri] != null && !((hitD.staticObject[ri].collisionUp & PhysicsCat.player) == PhysicsCat.player)) 
								continue;

							hitD.hits[ri] = tempHits[ri];
							hitD.UpdateDistances(ri, heightRadius);

							if(!hitD.IgnoreVCollision)
							{
								for(int i2 = 0; i2 < hitD.hitCount; i2++)
								{
									if(closestSurIndxD == -1 || hitD.disToSurUpcoming[ri] > rayHits_D[closestSurIndxD].DisToSurUpcoming)
									{
										if(hitD.dynamicObject[ri] != null)
										{
											// A platform is only ground when the hit point lies
											// below the feet plus 0.01, so the player can pass up
											// through it.
											if(hitD.dynamicObject[ri].isPlatform)
											{
												if(hitD.hits[ri].point.y < transform.position.y - heightRadius + 0.01f)
												{
													closestSurIndxD = i;
													hitD.index = ri;
												}
											}
											else
											{
												closestSurIndxD = i;
												hitD.index = ri;
											}
										}
										else
										{
											closestSurIndxD = i;
											hitD.index = ri;
										}
									}
								}
							}
						}
					}
				}
				#endregion
				#region Up
				{
					RayHit hitU = rayHits_U[i];
					// Only the first up hit is examined. Since Up is the last block in this loop
					// body, continue just drops this column's ceiling hit.
					hitU.hitCount = Physics2D.RaycastNonAlloc(origin, new Vector2(0,1), tempHits, rayDetectionDistance, raycastMask,transform.position.z + 1, transform.position.z -1);
					
					if(hitU.hitCount > 0)
					{
						Debug.DrawRay(origin, new Vector2(0,1)*tempHits[0].distance, Color.magenta);
						hitU.instanceID = tempHits[0].collider.gameObject.GetInstanceID();
						hitU.dynamicObject[0] = PhysicsObjectManager.GetDynamicObject(hitU.instanceID);
						hitU.staticObject[0] = PhysicsObjectManager.GetStaticObject(hitU.instanceID);

						//"ignore collisions"
						if(hitU.dynamicObject[0] != null && !((hitU.dynamicObject[0].collisionDown & PhysicsCat.player) == PhysicsCat.player)) 
							continue;

						if(hitU.staticObject[0] != null && !((hitU.staticObject[0].collisionDown & PhysicsCat.player) == PhysicsCat.player)) 
							continue;

						hitU.hits[0] = tempHits[0];
						hitU.UpdateDistances(0, heightRadius);
						if(!hitU.IgnoreVCollision)
						{
							if(closestSurIndxU == -1 || hitU.DisToSurUpcoming > rayHits_U[closestSurIndxU].DisToSurUpcoming)
							{
								closestSurIndxU = i;
							}
						}
					}
				}
				#endregion
			}

			for(int i = 0; i < rayCountV; i++)
			{
				Vector3 origin = new Vector3(transform.position.x, transform.position.y - heightRadius + ((heightRadius * 2)/(rayCountV-1)) * i, transform.position.z);
				if(i == 0)origin.y += skinThreshold;
				else if(i == rayCountV - 1)origin.y -= skinThreshold;

				#region Left
				{
					RayHit hitL = rayHits_L[i];
					hitL.hitCount = Physics2D.RaycastNonAlloc(origin, new Vector2(-1,0), tempHits, rayDetectionDistance, raycastMask,transform.position.z + 1, transform.position.z -1);
					
					if(hitL.hitCount > 0)
					{
						Debug.DrawRay(origin, new Vector2(-1,0)*tempHits[0].distance, Color.blue);
						hitL.instanceID = tempHits[0].collider.gameObject.GetInstanceID();
						hitL.dynamicObject[0] = PhysicsObjectManager.GetDynamicObject(hitL.instanceID);
						hitL.staticObject[0] = PhysicsObjectManager.GetStaticObject(hitL.instanceID);

						//"ignore collisions"
						if(hitL.dynamicObject[0] == null && hitL.staticObject[0] == null ||
						  ((hitL.dynamicObject[0] != null && (hitL.dynamicObject[0].collisionRight & PhysicsCat.player) == PhysicsCat.player) ||
						  (hitL.staticObject[0] != null && (hitL.staticObject[0].collisionRight & PhysicsCat.player) == PhysicsCat.player)))
						{
							hitL.hits[0] = tempHits[0];
							hitL.UpdateDistances(0, widthRadius);
							if(!hitL.IgnoreHCollision)
							{
								if(closestSurIndxL == -1 || hitL.DisToSurUpcoming > rayHits_L[closestSurIndxL].DisToSurUpcoming)
								{
									closestSurIndxL = i;
								}
							}
						}
					}
				}
				#endregion
				#region Right
				{
					RayHit hitR = rayHits_R[i];
					hitR.hitCount = Physics2D.RaycastNonAlloc(origin, new Vector2(1,0), tempHits, rayDetectionDistance, raycastMask,transform.position.z + 1, transform.position.z -1);
					
					if(hitR.hitCount > 0)
					{
						Debug.DrawRay(origin, new Vector2(1,0)*tempHits[0].distance, Color.magenta);
						hitR.instanceID = tempHits[0].collider.gameObject.GetInstanceID();
						hitR.dynamicObject[0] = PhysicsObjectManager.GetDynamicObject(hitR.instanceID);
						hitR.staticObject[0] = PhysicsObjectManager.GetStaticObject(hitR.instanceID);

						//"ignore collisions"
						if(hitR.dynamicObject[0] != null && !((hitR.dynamicObject[0].collisionLeft & PhysicsCat.player) == PhysicsCat.player)) 
							continue;

						// Right is the last block in the row loop, so continue drops only this
						// row's hit.
						if(hitR.staticObject[0] != null && !((hitR.staticObject[0].collisionLeft & PhysicsCat.player) == PhysicsCat.player)) 
							continue;

						hitR.hits[0] = tempHits[0];
						hitR.UpdateDistances(0, widthRadius);
						if(!hitR.IgnoreHCollision)
						{
							if(closestSurIndxR == -1 || hitR.DisToSurUpcoming > rayHits_R[closestSurIndxR].DisToSurUpcoming)
							{
								closestSurIndxR = i;
							}
						}
					}
				}
				#endregion
			}
		}

		/// <summary>
		/// Resets only the chosen indices; the RayHit data stays until overwritten.
		/// </summary>
		void ClearSurroundings()
		{
			closestSurIndxU = -1;
			closestSurIndxD = -1;
			closestSurIndxL = -1;
			closestSurIndxR = -1;
		}

		/// <summary>
		/// Eases both multipliers, then scales negative input by inputLeft and positive input by
		/// inputRight. Example: input -0.8 with inputLeft 0.5 gives -0.4.
		/// </summary>
		public float GetHInput()
		{
			float input = InputManager.GetAxis("Move Horizontal");
			inputLeft = Mathf.Lerp(inputLeft, inputLeftTarget, inputDamp);
			inputRight = Mathf.Lerp(inputRight, inputRightTarget, inputDamp);
			input = Mathf.Clamp(input, -1, 0) * inputLeft +  Mathf.Clamp(input, 0, 1) * inputRight;

			return input;
		}

		/// <summary>
		/// Turns velocity into per-step displacement, lets ModifyVelocity clip it against surfaces
		/// and Crush adjust it, then stores it back per second. Example: moveSpeed 5, input 1 gives
		/// 0.05 per step; a wall 0.02 away clips it to 0.02, so velocity.x becomes 2.
		/// </summary>
		Vector3 UpdateMotorNew()
		{
			velocity.y = Mathf.Clamp(velocity.y, -VELOCITY_MAX_Y, VELOCITY_MAX_Y);
			velocity.y += playerSkin_Current.Gravity * 0.01f;
			if(!latched)
			{
				velocity.x = (GetHInput() + overrideDirection) * moveSpeed;
			}
			else
			{
				velocity.x = CrateVelocity();
			}

			velocity = ModifyVelocity(velocity * 0.01f);
			velocity = Crush(velocity);
			velocity = velocity / 0.01f;

			Vector3 deltaPos = new Vector3(velocity.x  * 0.01f + objectsDelta.x, velocity.y  * 0.01f + objectsDelta.y, 0);
			
			// Facing only changes while moving, so standing still keeps the last direction.
			if(velocity.x != 0)
			{
				lastDirection.x = Mathf.Sign(velocity.x);
			}

			return deltaPos;
		}

		/// <summary>
		/// Slows the push to 0.1 input when the crate is half or less on ground, otherwise to 0.5.
		/// </summary>
		float CrateVelocity()
		{
			if(latchedProp.myDynamicObject.groundPercentage <= 0.5f)
			{
				inputLeftTarget = 0.1f;
				inputRightTarget = 0.1f;
			}
			else
			{
				inputLeftTarget = 0.5f;
				inputRightTarget = 0.5f;
			}

			float input = GetHInput();
			latchPropDelta = 0;
			return (input + overrideDirection) * moveSpeed;
		}

		/// <summary>
		/// Receives the intended per-step displacement and returns it clipped. Along the way it
		/// recomputes grounded, rebuilds objectsDelta from the touched surfaces and stamps ground
		/// transitions.
		/// </summary>
		Vector2 ModifyVelocity(Vector2 upcomingVel)//upcomingVel.y is in centimeters. Everything from hereon down will be in meters
		{
			bool tempGrounded = grounded;
			grounded = false;
			bool hitVertical = false;
			bool hitHorizontal = false;
			
			Vector2 calculatedVel = new Vector2(0,0);
			objectsDelta = Vector2.zero;
			
			#region Top and Bottom

			if(closestSurIndxD != -1)
			{
				int hitIndex = rayHits_D[closestSurIndxD].index;
				RayHit hitD = rayHits_D[closestSurIndxD];

				// Lands when the intended drop reaches the surface, or when resting exactly on it
				// and not rising. Example: heightRadius 0.82, hit at 0.85 gives DisToSur -0.03;
				// falling 0.05 is clipped to -0.03.
				if(upcomingVel.y <= hitD.DisToSurUpcoming || (hitD.DisToSur == 0 && upcomingVel.y <= 0))
				{
					if(hitD.DisToSur < 0)
					{
						calculatedVel.y = hitD.DisToSurUpcoming > 0 ? 0 : hitD.DisToSurUpcoming;

						//Prevent missing ground because of infinitely small number
						if(Mathf.Abs(calculatedVel.y) < Mathf.Epsilon)
						{
							calculatedVel.y = 0;
						}
					}

					// Carries the player with the ground's horizontal motion.
					if(Mathf.Abs(hitD.GetDeltaX) > Mathf.Abs(objectsDelta.x))
					{
						objectsDelta.x = hitD.GetDeltaX;
					}

					grounded = true;
					hitVertical = true;
				}

				if(hitD.IsMovingVertical)
				{
					if(upcomingVel.y <= hitD.DisToSurUpcoming || (hitD.DisToSur == 0 && hitD.IsMovingDown))
					{
						// Rides a vertical mover. Example: heightRadius 0.82, distance 0.85, step
						// -0.03, platform velocity 0.02 gives 0.82 - 0.80 = 0.02 up.
						objectsDelta.y += heightRadius - (rayHits_D[closestSurIndxD].hits[hitIndex].distance - Mathf.Abs(calculatedVel.y) - hitD.GetDeltaY);
						
						//Prevent Locking other moving platforms
						if(Mathf.Abs(objectsDelta.y) < Mathf.Epsilon)
						{
							objectsDelta.y = 0;
						}
					}
				}
			}
			
			
			if(closestSurIndxU != -1)
			{
				RayHit hitU = rayHits_U[closestSurIndxU];
				// Runs after the floor test, so a ceiling hit overrides the vertical result.
				// Mathf.Sign of 0 is 1, so a static ceiling gives a positive gap.
				if(heightRadius + upcomingVel.y >= hitU.hits[0].distance + hitU.GetDeltaY)
				{
					calculatedVel.y = (hitU.hits[0].distance - heightRadius - hitU.GetDeltaY) * Mathf.Sign(hitU.GetDeltaY);

					//Prevent missing ground because of infinitely small number
					if(Mathf.Abs(calculatedVel.y) < Mathf.Epsilon)
					{
						Debug.Log($"up value small {calculatedVel.y} {Mathf.Epsilon}");
						calculatedVel.y = 0;
					}

					hitVertical = true;
				}
			}
			

			#endregion


			#region Left and Right
			
			if(closestSurIndxL != -1)
			{
				RayHit hitL = rayHits_L[closestSurIndxL];
				// Mirrors the right-side test. The clip never moves the player rightward, and it
				// replaces any horizontal carry from the ground.
				if(-widthRadius + upcomingVel.x <= -(hitL.hits[0].distance - hitL.GetDeltaX))
				{
					calculatedVel.x = -(hitL.hits[0].distance - widthRadius - hitL.GetDeltaX);

					//Prevent missing wall because of infinitely small number
					if(Mathf.Abs(calculatedVel.x) < Mathf.Epsilon || calculatedVel.x > 0)
					{
						calculatedVel.x = 0;
					}

					objectsDelta.x = widthRadius - (hitL.hits[0].distance - Mathf.Abs(calculatedVel.x) - hitL.GetDeltaX);
					//Prevent Locking other moving platforms
					if(Mathf.Abs(objectsDelta.x) < Mathf.Epsilon)
					{
						objectsDelta.x = 0;
					}

					hitHorizontal = true;
				}
			}
			
			if(closestSurIndxR != -1)
			{
				RayHit hitR = rayHits_R[closestSurIndxR];
				// Checked after the left side, so when both trigger the right result wins.
				if(widthRadius + upcomingVel.x >= hitR.hits[0].distance + hitR.GetDeltaX)
				{
					calculatedVel.x = hitR.hits[0].distance - widthRadius - hitR.GetDeltaX;

					//Prevent missing wall because of infinitely small number
					if(Mathf.Abs(calculatedVel.x) < Mathf.Epsilon || calculatedVel.x < 0)
					{
						calculatedVel.x = 0;
					}

					objectsDelta.x = -(widthRadius - (hitR.hits[0].distance - Mathf.Abs(calculatedVel.x) + hitR.GetDeltaX));
					//Prevent Locking other moving platforms
					if(Mathf.Abs(objectsDelta.x) < Mathf.Epsilon)
					{
						objectsDelta.x = 0;
					}

					hitHorizontal = true;
				}
			}
			


			#endregion

			//final velocity
			if(!hitVertical) calculatedVel.y = upcomingVel.y;
			if(!hitHorizontal) calculatedVel.x = upcomingVel.x;

			// tempGrounded holds last step's state, so these run only on transitions.
			if(tempGrounded && !grounded)
			{
				leftGroundTime = Time.time;
			}

			if(!tempGrounded && grounded)
			{
				landedGroundTime = Time.time;
			}

			return calculatedVel;
		}
		/// <summary>
		/// Squeezes the box when opposite surfaces leave less than full size, failing the level
		/// below a half gap of 0.6 vertically or 0.1 horizontally. Otherwise it regrows a radius by
		/// 0.01 per step up to its maximum. Each resize rebuilds the ray arrays and overwrites the
		/// matching objectsDelta axis.
		/// </summary>
		public Vector2 Crush(Vector2 upcomingVel) //upcomingVel.y is in centimeters. Everything from hereon down will be in meters
		{
			const float MAX_HEIGHT = 0.82f;
			const float MAX_WIDTH = 0.26f;

			//Read the side points before a change of height rebuilds the side hit arrays
			float right = closestSurIndxR != -1 ? rayHits_R[closestSurIndxR].GetPointXUpcoming() : 0;
			float left = closestSurIndxL != -1 ? rayHits_L[closestSurIndxL].GetPointXUpcoming() : 0;

			float upOffset = -1;
			if(closestSurIndxU != -1 && closestSurIndxD != -1)
			{
				float up = rayHits_U[closestSurIndxU].GetPointYUpcoming();
				float down = rayHits_D[closestSurIndxD].GetPointYUpcoming();
				// Half the predicted gap between ceiling and floor. Example: floor 0, ceiling 1.4
				// gives 0.7, under 0.82, so the radius becomes 0.7, the body centres at 0.7,
				// vertical motion is cancelled and both vertical indices are cleared.
				upOffset = (up - down) * 0.5f;
				if(upOffset <= 0.6f)
				{
					GameManager.FailedLevel();
				}
				
				if(upOffset < MAX_HEIGHT)
				{
					float subHeight = down + upOffset;
					objectsDelta.y =  subHeight - transform.position.y;
					heightRadius = upOffset;
					UpdatePlayerSize();
					upcomingVel.y = 0;
					closestSurIndxD = -1;
					closestSurIndxU = -1;
				}
				else if(heightRadius < MAX_HEIGHT)
				{
					float newRadius = Mathf.Clamp(heightRadius + 0.01f, 0, MAX_HEIGHT);
					float subHeight = down + upOffset;
					objectsDelta.y =  subHeight - transform.position.y;
					heightRadius = newRadius;
					UpdatePlayerSize();
				}
			}

			if(heightRadius < MAX_HEIGHT && upOffset == -1)
			{
				float newRadius = Mathf.Clamp(heightRadius + 0.01f, 0, MAX_HEIGHT);
				// The centre rises by the same amount the radius grows, so the feet stay where
				// they are.
				objectsDelta.y =  newRadius -  heightRadius;
				heightRadius = newRadius;
				UpdatePlayerSize();
			}
			#region Horizontal

			float rightOffset = -1;
			if(closestSurIndxR != -1 && closestSurIndxL != -1)
			{
				rightOffset = (right - left) * 0.5f;
				if(rightOffset <= 0.1f)
				{
					GameManager.FailedLevel();
				}

				if(rightOffset < MAX_WIDTH)
				{
					float subWidth = left + rightOffset;
					objectsDelta.x =  subWidth - transform.position.x;
					widthRadius = rightOffset;
					UpdatePlayerSize();
					upcomingVel.x = 0;
					closestSurIndxR = -1;
					closestSurIndxL = -1;
				}
				else if(widthRadius < MAX_WIDTH)
				{
					float newRadius = Mathf.Clamp(widthRadius + 0.01f, 0, MAX_WIDTH);
					float subWidth = left + rightOffset;
					objectsDelta.x =  subWidth - transform.position.x;
					widthRadius = newRadius;
					UpdatePlayerSize();
				}
			}
			if(widthRadius < MAX_WIDTH && rightOffset == -1)
			{
				float newRadius = Mathf.Clamp(widthRadius + 0.01f, 0, MAX_WIDTH);
				// The centre moves right by the growth, so the left edge stays where it is.
				objectsDelta.x =  newRadius -  widthRadius;
				widthRadius = newRadius;
				UpdatePlayerSize();
			}
			#endregion
			
			return upcomingVel;
		}

		/// <summary>
		/// Per-ray record with up to two hits and their object lookups. index chooses which slot
		/// the properties read; only down detection sets it, other rays use slot 0.
		/// </summary>
		[Serializable]
		public class RayHit
		{
			public int instanceID;
			/// <summary>
			/// Holds the integer hit count returned by RaycastNonAlloc.
			/// </summary>
			public float hitCount;
			public int index;
			public DynamicObject[] dynamicObject = new DynamicObject[2];
			public StaticObject[] staticObject = new StaticObject[2];
			public RaycastHit2D[] hits = new RaycastHit2D[2];
			public float[] disToSur = new float[2];
			public float[] disToSurUpcoming = new float[2];

			public float DisToSur
			{
				get
				{
					return disToSur[index];
				}
				set
				{
					disToSur[index] = value;
				}
			}
			public float DisToSurUpcoming
			{
				get
				{
					return disToSurUpcoming[index];
				}
				set
				{
					disToSurUpcoming[index] = value;
				}
			}
			
			/// <summary>
			/// The hit object's velocity, read as how far that surface moves this step; 0 for
			/// static or unregistered objects.
			/// </summary>
			public float GetDeltaY
			{
				get
				{
					return dynamicObject[index] != null ? dynamicObject[index].velocity.y : 0;
				}
			}
			
			public float GetDeltaX
			{
				get
				{
					return dynamicObject[index] != null ? dynamicObject[index].velocity.x : 0;
				}
			}

			public float GetPointYUpcoming()
			{
				return hits[index].point.y + ((dynamicObject[index] != null)? dynamicObject[index].velocity.y : 0);
			}

			public float GetPointXUpcoming()
			{
				return hits[index].point.x + ((dynamicObject[index] != null)? dynamicObject[index].velocity.x : 0);
			}

			public bool pushable => dynamicObject[index] != null && dynamicObject[index].pushable;
			public bool IgnoreHCollision => staticObject[index] != null && staticObject[index].ignoreHCollision;
			public bool IgnoreVCollision => dynamicObject[index] != null && dynamicObject[index].ignoreVCollision;
			public bool hitSomething => hitCount > 0;
			public bool IsMovingVertical => GetDeltaY != 0;
			/// <summary>
			/// Dereferences without a check; ModifyVelocity reads it only after IsMovingVertical,
			/// which needs a dynamic object.
			/// </summary>
			public bool IsMovingDown => Mathf.Sign(dynamicObject[index].velocity.y) == -1;

			/// <summary>
			/// disToSur is colliderSize minus the hit distance: positive means overlap, negative
			/// means a gap. The upcoming value adds the surface's y velocity. Example: radius 0.82
			/// and distance 0.8205 snaps to 0, so resting contact compares equal to zero.
			/// </summary>
			public void UpdateDistances(int hitIndex, float colliderSize)
			{
				//Position - Scale + MoveVelocity - Raydistance
				disToSur[hitIndex] =  -(hits[hitIndex].distance - colliderSize);
				disToSurUpcoming[hitIndex] = disToSur[hitIndex] + GetDeltaY;

				//Snap
				if(Mathf.Abs(disToSur[hitIndex]) < 0.001f) disToSur[hitIndex] = 0;
				if(Mathf.Abs(disToSurUpcoming[hitIndex]) < 0.001f) disToSurUpcoming[hitIndex] = 0;
			}
		}
	}
}
