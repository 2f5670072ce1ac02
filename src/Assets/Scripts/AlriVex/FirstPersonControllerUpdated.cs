/*
 * Moves a first-person body from look and move input, with yaw on the body transform and pitch on
 * the head transform. UpdateController turns the body, holds it at a fixed height above the ground
 * found by a downward raycast, and projects the move input onto the ground plane. It then pushes
 * that move out of overlapping colliders in short substeps before applying the summed
 * displacement. The field velocity is scratch state that UpdateHeight, CheckCollision and
 * ClampVelocity share within one UpdateController call. Update toggles sprint and plays footsteps
 * from the distance that movement accumulates, and UpdateSim and UpdateCamera do nothing until the
 * controller is activated.
 */
using UnityEngine;
using Rewired;

namespace AlriVex
{
    [RequireComponent(typeof(SphereCollider))]
    [RequireComponent(typeof(Rigidbody))]
    public class FirstPersonControllerUpdated : MonoBehaviour
    {
        public LayerMask layerMask;
        public LayerMask groundLayerMask;
        private bool isActive;

        public float mouseSensitivity = 2.0f;
        public float gravity = -10.0f;
        /// <summary>
        /// Longest displacement tested for overlap in one substep; with 0.4, a move of length 1.0
        /// is tested as 0.4, 0.4 and 0.2.
        /// </summary>
        public float maxDelta = 0.4f;

        public float moveSpeed = 6f;
        public float runMultiplier = 2.0f;

        public float verticalAngleClampMin = -60f;
        public float verticalAngleClampMax = 60f;

        /// <summary>
        /// Travelled distance, in the same units as the per-call displacement, that plays one
        /// footstep sound in Update.
        /// </summary>
        public float stride = 2.2f;

        public Transform head;

        public bool isGrounded;
        public Vector3 angle;
        public Camera cam;

        [HideInInspector]
        public Vector3 clamp;

        /// <summary>
        /// Ground normal from the latest UpdateHeight, or world up when no ground is hit; used to
        /// flatten the move direction onto slopes.
        /// </summary>
        private Vector3 surfaceNormal;
        /// <summary>
        /// A displacement for the current UpdateController call, not a per-second speed: it is
        /// zeroed at the start of each call and added to the position at the end.
        /// </summary>
        private Vector3 velocity;

        public bool IsActive
        {
            get
            {
                return isActive;
            }
        }

#region Awake

        private void Start()
        {
            sphereCollider = GetComponent<SphereCollider>();
            // Fixed buffer for OverlapSphereNonAlloc, so at most ten overlapping colliders are
            // resolved per substep.
            colliders = new Collider[10];

            // With dt of zero the move delta scales to zero, so this call only applies look input
            // and snaps the body to ground height.
            UpdateController(0.0f);
        }

#endregion

        #region Head Transform

        public Transform HeadTransform
        {
            get
            {
                return head;
            }
        }

        public Vector3 HeadDirection
        {
            get
            {
                return head.TransformDirection(Vector3.forward);
            }
        }

        #endregion

#region Update Input

        private RaycastHit hits;

        private bool run;

        // Update is called once per frame
        private void Update()
        {
            // Sprint turns on with the Sprint press and stays on until both move axes read exactly
            // zero.
            if(isActive)
            {
                if (InputManager.GetButtonDown("Sprint"))
                {
                    run = true;
                }

                //Turn off the sprint
                if (run && InputManager.GetAxis("Move Horizontal") == 0.0f && InputManager.GetAxis("Move Vertical") == 0.0f)
                {
                    run = false;
                }

                // One step sound is played per stride, and distance beyond the stride is dropped
                // rather than carried into the next step.
                if (accumulatedDistance >= stride)
                {
                    ContentManager_Audio.SetEvent("FPC_Step", true);
                    accumulatedDistance = 0;
                }
            }
        }

        /// <summary>
        /// Called each LateUpdate by the brain, after the simulation tick has set the head pose.
        /// </summary>
        public void UpdateCamera(Vector3 offset)
        {
            //Update the camera position
            if (isActive)
            {
                CameraFollow.SetPosition(head.position + offset, true);
                CameraFollow.SetRotation(Quaternion.LookRotation(head.TransformDirection(Vector3.forward)).eulerAngles, false);
            }
        }

        #endregion

        #region Setters

        public void SetControllerActive(bool active)
        {
            isActive = active;
        }

        #endregion
        
#region FixedUpdate Movement

        /// <summary>
        /// Sum of applied displacement lengths, including the vertical ground snap.
        /// </summary>
        private float accumulatedDistance;

        public void UpdateSim(float dt)
        {
            if(isActive)
            {
                UpdateController(dt);
            }
        }

        /// <summary>
        /// Teleports so that the head, not the body root, lands on trans.position, by shifting the
        /// body by the head-to-target difference; yaw goes to the body and pitch to the head.
        /// </summary>
        public void SetPosAndRot(Transform trans)
        {
            velocity = Vector3.zero;

            angle = trans.eulerAngles;
            Vector3 difference = trans.position - head.position;
            transform.position += difference;

            transform.localRotation = Quaternion.Euler(0.0f, angle.y, 0.0f);
            head.localRotation = Quaternion.Euler(angle.x, 0.0f, 0.0f);
        }

        public void UpdateController(float dt)
        {
            //Turn the body on the y axis
            angle += new Vector3(-InputManager.GetAxis("Look Vertical") * 0.7f, InputManager.GetAxis("Look Horizontal"), 0.0f) * mouseSensitivity * Cursor3D.Sensitivity;
            // A single 360-degree step keeps yaw within 0 to 360 as long as one call's look input
            // is less than a full turn.
            if (angle.y > 360.0f)
            {
                angle.y -= 360.0f;
            }
            else if (angle.y < 0.0f)
            {
                angle.y += 360.0f;
            }

            angle.x = Mathf.Clamp(angle.x, verticalAngleClampMin, verticalAngleClampMax);
            transform.localRotation = Quaternion.Euler(0.0f, angle.y, 0.0f);
            head.localRotation = Quaternion.Euler(angle.x, 0.0f, 0.0f);

            // Start with no displacement; UpdateHeight then fills in only the vertical snap.
            velocity.x = velocity.z = velocity.y = 0f;
            UpdateHeight();

            Vector3 input = new Vector3(InputManager.GetAxis("Move Horizontal"), 0.0f, InputManager.GetAxis("Move Vertical"));
            // Keeps diagonal input as long as straight input: (1,0,1) becomes about (0.71,0,0.71).
            input = Vector3.ClampMagnitude(input, 1.0f);
            Vector3 delta = transform.TransformDirection(input);


            // Crossing the normal with the direction and then crossing back removes the part along
            // the normal, leaving the direction along the surface; on flat ground the horizontal
            // direction is unchanged.
            Vector3 projected = Vector3.Cross(surfaceNormal, delta);
            delta = Vector3.Cross(projected, surfaceNormal);
            // The projected vector already carries the input length, so it is scaled by that
            // length a second time: half deflection on flat ground yields a quarter of full-speed
            // displacement.
            delta *= moveSpeed * dt * (input.magnitude);
            if(run)
            {
                delta *= runMultiplier;
            }

            if (delta != Vector3.zero)
            {
                //Prevent delta from making a huge array
                int i = Mathf.CeilToInt(delta.magnitude / maxDelta);
                // With maxDelta 0.4, a delta of length 1.0 gives ceil(2.5) = 3 substeps.
                for(int count = 0; count < i; ++count)
                {
                    Vector3 deltaMovement = delta.magnitude > maxDelta ? delta.normalized * maxDelta : delta;
                    delta -= deltaMovement;

                    Vector3 _deltaMovement = CheckCollision(deltaMovement);
                    velocity += _deltaMovement;

                    UpdateHeight();

                    // A changed step means a collider pushed the body, so the remaining substeps
                    // are skipped for this call.
                    if (_deltaMovement != deltaMovement)
                    {
                        break;
                    }
                }
            }

            velocity = ClampVelocity(velocity);
            accumulatedDistance += velocity.magnitude;
            transform.position += velocity;
        }

        private void UpdateHeight()
        {
            // Casts up to 5 units down; a hit puts the origin 1.2 above the hit point, e.g. a hit
            // at y 0 with the body at y 1.5 gives velocity.y of -0.3.
            if(Physics.Raycast(transform.position, Vector3.down, out hits, 5.0f, groundLayerMask))
            {
                velocity.y = hits.point.y + 1.2f - transform.position.y;
                isGrounded = true;
                surfaceNormal = hits.normal;
            }
            else
            {
                // With no ground in range, velocity.y is left as it was.
                isGrounded = false;
                surfaceNormal = Vector3.up;
            }
        }

        #region Detect Collisions

        private SphereCollider sphereCollider;
        private Collider[] colliders;

        private Vector3 CheckCollision(Vector3 delta)
        {
            // Tests the sphere where the body would be after the displacement gathered so far plus
            // this step.
            Vector3 newPos = transform.position + sphereCollider.center + velocity + delta;

            int count = Physics.OverlapSphereNonAlloc(newPos, sphereCollider.radius, colliders, layerMask, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; ++i)
            {
                if(colliders[i].gameObject == gameObject)
                {
                    continue;
                }

                Vector3 closestPointOnCollider = colliders[i].ClosestPoint(newPos);
                Vector3 dirFromClosestPoint = closestPointOnCollider - newPos;

                // Moves away from the closest point by the overlap depth: with radius 0.5 and the
                // closest point 0.3 away, the sphere moves 0.2 directly away from it.
                Vector3 dirToPush = dirFromClosestPoint.normalized * (-(sphereCollider.radius - dirFromClosestPoint.magnitude));

                newPos += dirToPush;
                delta += dirToPush;
                // Pushes never change height; vertical placement is left to UpdateHeight.
                delta.y = 0f;
            }
            return delta;
        }

        /// <summary>
        /// Mathf.Sign returns 1 for zero, so a zero component counts as positive, but only zero is
        /// ever written back. Example: clamp (1,0,0) turns v.x of -0.1 into 0 and lets +0.1 pass.
        /// </summary>
        private Vector3 ClampVelocity(Vector3 v)
        {
            //If we are clamping in a direction
            //clamp.
            if(clamp.x == 1 && Mathf.Sign(v.x) == -1)
            {
                v.x = 0;
            }
            else if(clamp.x == -1 && Mathf.Sign(v.x) == 1)
            {
                v.x = 0;
            }

            if (clamp.z == 1 && Mathf.Sign(v.z) == -1)
            {
                v.z = 0;
            }
            else if (clamp.z == -1 && Mathf.Sign(v.z) == 1)
            {
                v.z = 0;
            }

			if (clamp.y == 1 && Mathf.Sign(v.y) == -1)
			{
				v.y = 0;
			}
			else if (clamp.y == -1 && Mathf.Sign(v.y) == 1)
			{
				v.y = 0;
			}

            return v;
        }

#endregion

        private bool AlmostZero(float value1, float error)
        {
            // True only strictly inside the open range from -error to error.
            if (value1 < error && value1 > -error)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike Mathf.Sign, returns 0 for zero.
        /// </summary>
        private int Sign(float value)
        {
            if (value > 0.0f)
            {
                return 1;
            }
            else if (value < 0.0f)
            {
                return -1;
            }

            return 0;
        }
        #endregion
    }
}
