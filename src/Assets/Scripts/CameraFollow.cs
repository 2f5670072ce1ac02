/*
 * Moves one camera each LateUpdate toward a target transform, newTarget, and exposes static access
 * for other code. Callers queue position changes in frameDelta, which is eased, or directDelta,
 * which is applied at once, and rotation changes in frameAngleDelta or frameAngleDirect.
 * NewCameraMovement consumes these and zeroes them while following. Static members reach the
 * component through instance and myCamera, so they need Awake to have run first. Movement happens
 * only while active is true and the GameObject is enabled, and Awake clears both.
 */
using System;
using UnityEngine;
using AlriVex;
using UnityEngine.Rendering.PostProcessing;

namespace AlriVex
{
	public class CameraFollow : MonoBehaviour {

		public CameraSettings camSettings;
		public AnimationCurve curve;

		public Transform target;
		public float smooth;

		public CameraMode cameraMode;

		public Vector3 velocity;

		public PostProcessLayer postProcessLayer;

		public CameraConfig defaultConfig;

		/// <summary>
		/// Gate for NewCameraMovement, set through Activate.
		/// </summary>
		public bool active = false;

		public Collider myCollider;
		/// <summary>
		/// Shared by the static clipping, FOV and GetCamera members; taken from this GameObject in
		/// Awake.
		/// </summary>
		static Camera myCamera;

		[Serializable]
		public class CameraConfig
		{
			public Vector3 offset;
			public Vector3 rot;
			public bool useConfig;
			public bool lookatDisabled;
		}

		[Serializable]
		public class CameraSettings
		{
			public Vector3 offset;
			public Vector3 offsetLookat;
			public bool lookatDisabled;
		}

		public enum CameraMode
		{
			followingPlayer, detatched
		}

		public static CameraFollow instance;
		public Transform newTarget;

		public static Vector3 directDelta;

		public static CameraConfig lastConfig;

		/// <summary>
		/// Returns zero and only logs a warning on set when no camSettings object is assigned.
		/// </summary>
		public static Vector3 Offset 
		{
			get 
			{
				if (instance.camSettings != null) 
				{
					return instance.camSettings.offset;
				} 
				else 
				{
					return Vector3.zero;
				}
			}
			set 
			{
				if (instance.camSettings != null) 
				{
					instance.camSettings.offset = value;
				}
				else
				{
					Debug.LogWarning ("No camera settings object assigned");
				}
			}
		}

		public static float NearClippingPlane 
		{
			get 
			{ 
				return myCamera.nearClipPlane; 
			} 
			set
			{
				myCamera.nearClipPlane = value;
			}
		}

		public static bool Interactable 
		{
			get 
			{ 
				return instance.myCollider.enabled; 
			} 
			set
			{
				instance.myCollider.enabled = value;
			}
		}

		public static bool IsLookatDisabled 
		{
			get 
			{
				if (instance.camSettings != null) 
				{
					return instance.camSettings.lookatDisabled;
				} 
				else 
				{
					return false;
				}
			}
			set 
			{
				if (instance.camSettings != null) 
				{
					instance.camSettings.lookatDisabled = value;
				}
				else
				{
					Debug.LogWarning ("No camera settings object assigned");
				}
			}
		}

		public static float FOV
		{
			get
			{
				return myCamera.fieldOfView;
			}
		}

		/// <summary>
		/// myCamera must be set before Activate(false), because Activate returns without changing
		/// active while myCamera is missing.
		/// </summary>
		void Awake()
		{
			myCamera = gameObject.GetComponent<Camera> ();
			instance = this;
			cameraMode = CameraMode.followingPlayer;
			postProcessLayer = GetComponent<PostProcessLayer> ();
			Activate (false);
		
			// With the GameObject inactive, LateUpdate does not run until EnableGO is called.
			DisableGO ();
		}

		/// <summary>
		/// smooth and angleSmooth are SmoothDamp times in seconds. Other states keep the current
		/// values, and only playing turns on rotateWithMovement.
		/// </summary>
		public void UpdateCameraMode( GameState state )
		{
			switch (state) 
			{
			case GameState.playing:
				smooth = 0.8f;
				angleSmooth = 0.8f;
				rotateWithMovement = true;
				break;
			case GameState.puzzleMode:
				smooth = 0.3f;
				angleSmooth = 0.3f;
				rotateWithMovement = false;
				break;
			case GameState.FPC:
				smooth = 0.1f;
				angleSmooth = 0.1f;
				rotateWithMovement = false;
				break;
			case GameState.optionsMenu:
				smooth = 0.1f;
				angleSmooth = 0.1f;
				rotateWithMovement = false;
				break;
			}
		}

		[ConsoleCommand("PostProcess_Enable")]
		static public void PostProcess_Enable( bool value )
		{
			if (CameraFollow.instance)
			{
				instance.postProcessLayer.enabled = value;
			}
		}

		public static Camera GetCamera ()
		{
			return myCamera;
		}

		public static Vector3 GetPosition ()
		{
			return instance.transform.position;
		}

		public static Quaternion GetRotation ()
		{
			return instance.transform.rotation;
		}

		public void DisableGO()
		{
			gameObject.SetActive (false);
		}
		public void EnableGO()
		{
			gameObject.SetActive (true);
		}

		public static void Disable()
		{
			instance.enabled = false;
		}

		public static void Enable()
		{
			instance.enabled = true;
		}

		/// <summary>
		/// Ignores the call while myCamera is unset.
		/// </summary>
		public static void Activate(bool value)
		{
			if (!myCamera) 
			{

				return;

			}

			instance.active = value;
		}

		public static void SetFarClippingPlane( float value )
		{
			if (myCamera.farClipPlane != value) 
			{
				myCamera.farClipPlane = value;
			}
		}

		public static void SetNearClippingPlane( float value )
		{
			if (myCamera.nearClipPlane != value) 
			{
				myCamera.nearClipPlane = value;
			}
		}

		/// <summary>
		/// Reads the current sign group's camera config, not camSettings.
		/// </summary>
		[ConsoleCommand("Camera_DisplayOffset")]
		public static Vector3 DisplayOffset ()
		{
			return LevelImproved.currentSignGroup.signGroupData.camConfig.offset;
		}
		[ConsoleCommand("Camera_SetOffset")]
		public static void SetOffset (float x, float y, float z)
		{
			Vector3 newOffset = new Vector3 (x, y, z);
			LevelImproved.currentSignGroup.signGroupData.camConfig.offset = newOffset;
		}

		public static Vector3 GetTargetPosition ()
		{
			return instance.newTarget.position;
		}

		public static Vector3 GetTargetRotation ()
		{
			return instance.newTarget.eulerAngles;
		}

		/// <summary>
		/// Maps the player position through the current sign group, then subtracts the target
		/// position. For example, a mapped (5,2,0) with the target at (5,0,-4) gives (0,2,4).
		/// </summary>
		public Vector3 GetActualOffset( Vector3 playerPos )
		{
			Vector3 playerPosSG = LevelImproved.currentSignGroup.GetPosition (playerPos);

			Vector3 offset = playerPosSG - newTarget.position;

			return offset;
		}


		/// <summary>
		/// Compares the straight-line distance from the camera to newTarget with margin.
		/// </summary>
		public bool IsAtTarget( float margin )
		{
			Vector3 actualPos = newTarget.position;

			float dis = (actualPos - transform.position).magnitude;

			return dis <= margin;

		}
		/// <summary>
		/// Runs after the frame's Update calls, so deltas queued in them are applied.
		/// OnCameraAfterRender fires even when NewCameraMovement returns early.
		/// </summary>
		void LateUpdate()
		{
			NewCameraMovement ();

			if (OnCameraAfterRender != null) 
			{
				OnCameraAfterRender ();
			}
		}


		public float angleSmooth = 0.8f;

		/// <summary>
		/// Eased movement queued this frame. It is added to newTarget before SmoothDamp, so the
		/// camera lags behind it.
		/// </summary>
		public static Vector3 frameDelta;

		//NEW CAMERA SETTINGS
		public bool useNewMethod = true;
		/// <summary>
		/// Seconds a move axis must be held to reach the full maxLookAngle tilt.
		/// </summary>
		public float timeToMaxAngle = 2;
		public float angleSpeed = 45;

		public float maxLookAngle = 10;
		/// <summary>
		/// Speed that gives full tilt in the older, non-input method.
		/// </summary>
		public float maxLookDis = 0.4f;

		public bool useFollow = true;
		public bool useLook = true;

		public bool shake = false;




		/// <summary>
		/// frameAngleDelta is added to the target angles before smoothing; frameAngleDirect is
		/// added to the camera and target after smoothing.
		/// </summary>
		public static Vector3 frameAngleDelta;
		public static Vector3 frameAngleDirect;



		/// <summary>
		/// Seconds each move axis has been held in one direction; reset when the axis is released
		/// or reversed.
		/// </summary>
		public Vector2 inputTime;
		Vector2 moveInputLast;

		public float shakeIntensity;
		public Vector3 shakeMovement;
		public Vector3 shakeVelocity;



		public float shakeSmooth;

		public Vector2 userLookAngle;
		public Vector2 userMoveAngle;
		public Vector2 cameraAngle;

		public const float USER_LOOK_X_MAX = 8;
		public const float USER_LOOK_Y_MAX = 8;

		private Vector3 angleVelocity;

		public bool rotateWithMovement = true;

		public static event OnCameraEventHandler OnCameraAfterRender;

		public delegate void OnCameraEventHandler();


		/// <summary>
		/// Scales delta before queueing it. For example, delta (1,0,0) with updateRate 20 at
		/// smoothDeltaTime 0.02 gives 1*20*0.05*0.02 = 0.02 on x.
		/// </summary>
		public static void Move_Speed(Vector3 delta, float updateRate )
		{
			Vector3 deltaByTime = (delta * updateRate);
			frameDelta += deltaByTime * 0.05f * Time.smoothDeltaTime;
		}

		public static void Move_Direct(Vector3 delta)
		{
			directDelta += delta;
		}

		public static void Move(Vector3 delta)
		{
			frameDelta += delta;
		}

		/// <summary>
		/// Interpolating moves the target so the camera eases after it. Otherwise directDelta is
		/// replaced, moving target and camera together, and pending eased movement is dropped.
		/// </summary>
		public static void SetPosition(Vector3 pos, bool interpolate)
		{
			if (interpolate) {
				
				frameDelta += pos - instance.newTarget.position;
			} else {
				directDelta = pos - instance.newTarget.position;
				frameDelta = Vector3.zero;
			}
		}
		public static void Rotate(Vector3 rot)
		{
			frameAngleDelta += rot;
		}
		public static void RotateDirect(Vector3 rot)
		{
			frameAngleDirect += rot;
		}
		/// <summary>
		/// Works like SetPosition, but on Euler angles measured from newTarget.
		/// </summary>
		public static void SetRotation(Vector3 rot, bool interpolate)
		{
			if (interpolate) {

				frameAngleDelta += rot - instance.newTarget.eulerAngles;
			} else {
				frameAngleDirect = rot - instance.newTarget.eulerAngles;
				frameAngleDelta = Vector3.zero;
			}
		}

		/// <summary>
		/// Total movement queued but not yet applied; reported as zero in the options menu.
		/// </summary>
		public static Vector3 Delta()
		{
			if (GameManager.GetGameState () == GameState.optionsMenu) 
			{
				return Vector3.zero;
			}

			return frameDelta + directDelta;
		}

		public static void Shake(bool value)
		{
			instance.shake = value;
			
		}

		public static void SetShake(float shakeIntensity, float shakeSmooth)
		{
			instance.shakeIntensity = shakeIntensity;
			instance.shakeSmooth = shakeSmooth;
		}

		/// <summary>
		/// Eases shakeMovement toward a fresh random point within 0.05 × intensity while shaking,
		/// or back toward zero otherwise. Only the per-frame change goes through Move_Direct, so
		/// the summed displacement equals shakeMovement.
		/// </summary>
		public void ApplyShake ()
		{
			if (!shake) 
			{
				if (shakeMovement != Vector3.zero) 
				{
					Vector3 prevShakeMovement = shakeMovement;
					shakeMovement = Vector3.SmoothDamp (shakeMovement, Vector3.zero, ref shakeVelocity, shakeSmooth, 1, Time.smoothDeltaTime);
					Move_Direct (shakeMovement - prevShakeMovement);
				}
			} 
			else 
			{
				Vector3 prevShakeMovement = shakeMovement;		
				Vector3 shakeMovementTemp = UnityEngine.Random.insideUnitSphere * shakeIntensity * 0.05f;
				shakeMovement = Vector3.SmoothDamp (shakeMovement, shakeMovementTemp, ref shakeVelocity, shakeSmooth, 1, Time.smoothDeltaTime);
				Move_Direct (shakeMovement - prevShakeMovement);
			}
		}

		public void NewCameraMovement()
		{
			if (!active) {
				return;
			}

			ApplyShake ();

			if (useFollow) {

				if (cameraMode == CameraMode.followingPlayer) 
				{


					// Converts the queued movement to movement per second. The step is clamped to
					// 0.01–1 so a tiny frame time cannot inflate it; for example, 0.02 over 0.02 s
					// gives 1. Only the older tilt method uses this value.
					Vector3 deltaByTime = (frameDelta / Mathf.Clamp (Time.smoothDeltaTime, 0.01f, 1f)); //Correct Framerate

					newTarget.position += frameDelta;
					// The target moves by frameDelta before smoothing and by directDelta after, so
					// directDelta shifts both the target and the result with no lag.
					Vector3 pos = Vector3.SmoothDamp (transform.position, newTarget.position, ref velocity, smooth, Mathf.Infinity, Time.smoothDeltaTime);
					newTarget.position += directDelta;
					pos += directDelta;

					// The position is skipped only when the result is exactly the zero vector.
					if (pos != Vector3.zero) 
					{
						transform.position = pos;
					}

					frameDelta = Vector3.zero;
		
					directDelta = Vector3.zero;
				
					if (useLook) {

						if (rotateWithMovement) 
						{
							if (useNewMethod) {

								float scaleVal = 1;
								float scaleValY = 1;

								SignGroup sg = LevelImproved.currentSignGroup;

								// A sign group that disallows rotation zeroes both input scales.
								// Otherwise only move input takes the group's scale.
								if (sg) {
									if (sg.signGroupData.allowCameraRotation) {
										scaleVal = sg.signGroupData.scale;
										scaleValY = 1;
									} else {
										scaleVal = 0;
										scaleValY = 0;
									}
								}

								Vector2 moveInput = new Vector2 (InputManager.GetAxis ("Move Horizontal")*scaleVal, InputManager.GetAxis ("Move Vertical")*scaleVal);
								Vector2 lookInput = new Vector2 ((InputManager.GetAxis("Mouse X")+InputManager.GetAxis("Cursor Horizontal")) * scaleValY, (InputManager.GetAxis("Mouse Y")+InputManager.GetAxis("Cursor Vertical")) * scaleValY);

								// Subtracts 0.8 from each axis magnitude and clamps at zero before
								// Utilities.Sign, then reapplies the axis direction.
								moveInput.x = Utilities.Sign (Mathf.Clamp01 (Mathf.Abs (moveInput.x) - 0.8f)) * Utilities.Sign (moveInput.x);
								moveInput.y = Utilities.Sign (Mathf.Clamp01 (Mathf.Abs (moveInput.y) - 0.8f)) * Utilities.Sign (moveInput.y);

								if (moveInput.x == 0 || Utilities.Sign (moveInputLast.x) != Utilities.Sign (moveInput.x)) {
									inputTime.x = 0;
								}
								if (moveInput.y == 0 || Utilities.Sign (moveInputLast.y) != Utilities.Sign (moveInput.y)) {
									inputTime.y = 0;
								}

								// Held time grows by deltaTime scaled by the input magnitude.
								inputTime.x += Time.deltaTime * Mathf.Abs (moveInput.x);
								inputTime.y += Time.deltaTime * Mathf.Abs (moveInput.y);

								// Pitch from vertical movement applies only in a portal, while yaw
								// always does. For example, with timeToMaxAngle 2, a 1-second hold
								// gives half of maxLookAngle.
								if (PlayerMotorBest.InPortal) {
									userMoveAngle.x = maxLookAngle * Mathf.Clamp01 (inputTime.y / timeToMaxAngle) * Utilities.Sign (-moveInput.y);
								} else {
									userMoveAngle.x = 0;
								}
								userMoveAngle.y = maxLookAngle * Mathf.Clamp01 (inputTime.x / timeToMaxAngle) * Utilities.Sign (moveInput.x);



								// Look input accumulates up to ±8 degrees. At angleSpeed 45, input
								// 1 and 0.02 s, it adds 0.9 per frame and reaches the limit after
								// about 9 frames.
								userLookAngle.x = Mathf.Clamp (userLookAngle.x + -lookInput.y * angleSpeed * Time.deltaTime, -USER_LOOK_X_MAX, USER_LOOK_X_MAX);
								userLookAngle.y = Mathf.Clamp (userLookAngle.y + lookInput.x * angleSpeed * Time.deltaTime, -USER_LOOK_Y_MAX, USER_LOOK_Y_MAX);

								// The look offset is cleared when moving without looking, or when
								// the sign group blocks rotation.
								if ((lookInput == Vector2.zero && moveInput != Vector2.zero) || scaleValY == 0) {
									userLookAngle = Vector3.zero;
								}

								cameraAngle = userMoveAngle + userLookAngle;

								moveInputLast = moveInput;
							} else {

								// Tilt grows with movement speed up to maxLookDis, capped at
								// maxLookAngle.
								userMoveAngle = new Vector3 () { x = maxLookAngle * Mathf.Clamp01 (Mathf.Abs (deltaByTime.y) / maxLookDis) * Utilities.Sign (-deltaByTime.y), y = maxLookAngle * Mathf.Clamp01 (Mathf.Abs (deltaByTime.x) / maxLookDis) * Utilities.Sign (deltaByTime.x) };
								cameraAngle = userMoveAngle;
							}
						} else 
						{
							cameraAngle = Vector2.zero;
						}

						// cameraAngle only shifts the smoothing goal and is never stored in
						// newTarget, so the tilt fades when input stops.
						newTarget.eulerAngles += frameAngleDelta;

						Vector3 newAngle = Vector3.zero;
						// SmoothDampAngle eases each axis along the shorter way around 360
						// degrees. Roll (z) gets no input offset.
						newAngle.x = Mathf.SmoothDampAngle (transform.eulerAngles.x, newTarget.eulerAngles.x + cameraAngle.x, ref angleVelocity.x, angleSmooth, Mathf.Infinity, Time.smoothDeltaTime);
						newAngle.y = Mathf.SmoothDampAngle (transform.eulerAngles.y, newTarget.eulerAngles.y + cameraAngle.y, ref angleVelocity.y, angleSmooth, Mathf.Infinity, Time.smoothDeltaTime);
						newAngle.z = Mathf.SmoothDampAngle (transform.eulerAngles.z, newTarget.eulerAngles.z, ref angleVelocity.z, angleSmooth, Mathf.Infinity, Time.smoothDeltaTime);

						newAngle += frameAngleDirect;
						newTarget.eulerAngles += frameAngleDirect;

						if (newAngle != Vector3.zero) {
							transform.rotation = Quaternion.Euler (newAngle);
						}

						// Queued angles are used once, then cleared for the next frame.
						frameAngleDelta.x = frameAngleDelta.y = frameAngleDelta.z = 0;
						frameAngleDirect.x = frameAngleDirect.y = frameAngleDirect.z = 0;
					}
				}
			}
		}
	}
}
