/*
 * Drives a first-person body that TimeManager steps while it is enabled. Update turns key presses
 * into flags, UpdateSim turns mouse and axis input into rotation and a per-step displacement, and
 * LateUpdate eases the camera after the head. Movement is projected onto the ground normal from a
 * downward ray, gravity accumulates while airborne, and colliders within the capsule radius push
 * the body out. F inside a puzzle volume switches between this controller and the side-view player
 * across two frames. Trigger callbacks on FPC_Portal objects track that volume, lock or free the
 * cursor, and switch levels while active.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;

namespace AlriVex {
    [RequireComponent(typeof(Rigidbody))]
    [RequireComponent(typeof(CapsuleCollider))]
    public class FirstPersonController : MonoBehaviour, TimeManager.IUpdatable {
        public float mouseSensitivity;

        public LayerMask layerMask;

        public Transform head;
        public Vector3 offset, offsetLookat;

        public bool isActive;
        public bool inPuzzleVolume;
        public bool isGrounded;
        bool jump;

        /// <summary>
        /// Per-step values: the jump sets a y step of jumpForce * dt, and falling adds dt * dt *
        /// gravity to it each step.
        /// </summary>
        public float gravity, jumpForce;
        /// <summary>
        /// Length of the ground ray: half the capsule height plus 0.5.
        /// </summary>
        float feetLength;
        public int maxReach;

        RaycastHit hits;

        public float moveSpeed, runMultiplier;
        bool run;

        public float smoothTimeRot, smoothTimePos;

        /// <summary>
        /// x is pitch, clamped to the vertical limits; y is yaw, wrapped into 0..360.
        /// </summary>
        public Vector3 angle;

        public float verticalAngleClampMin, verticalAngleClampMax;

        Vector3 surfaceNormal;

        RaycastHit[] viewHits = new RaycastHit[1];

        Vector3 velocity;

        /// <summary>
        /// SmoothDamp's running velocity; it has to persist between frames for the camera damping
        /// to work.
        /// </summary>
        Vector3 vel;
        Camera cam;

        CapsuleCollider capCollider;

        Vector3 prev;
        float prevFloat;
        public Transform handPos;
        public MovableObjectWorld latchedObject;
        public bool inReach, isLatched;
        Vector3 dir;

        void Start() {
            cam = CameraFollow.GetCamera();
            // A capsule 2 units tall gives a ground ray of 1.5. The camera culling mask set just
            // after hides three background groups while moving in first person.
            feetLength = GetComponent<CapsuleCollider>().height * 0.5f + .5f;

            // Hack because we are monitoring RIGHT SHIFT
            // and we don't want to break from FPC_Brain.cs
            PuzzleMode.IsFPC_Enabled = true;

            // Hide whatever layers we don't want to see while we move around in FPV
            cam.cullingMask = ~(
                (1 << LayerMask.NameToLayer("Background/Group2"))
                | (1 << LayerMask.NameToLayer("Background/Group3"))
                | (1 << LayerMask.NameToLayer("Background/Group4"))
            );

            capCollider = GetComponent<CapsuleCollider>();
        }

        void OnEnable() {
            // Registered only while enabled, so UpdateSim stops when the component is disabled.
            TimeManager.AddToUpdateSim(this);
        }

        void OnDisable() {
            TimeManager.RemoveFromUpdateSim(this);
        }

        void Update() {
            // F only toggles modes while inside a puzzle volume.
            if (Input.GetKeyDown(KeyCode.F)) {
                if (inPuzzleVolume) {
                    if (!isActive)
                        StartCoroutine(TransitionToFPC());
                    else
                        StartCoroutine(TransitionToSignPlayer());
                }
            }

            if (isActive) {
                if (Input.GetButtonDown("Jump")) {
                    jump = true;
                }

                // Latch/Drop an object
                if (Input.GetKeyDown(KeyCode.E) && latchedObject) {
                    // The first E press latches the object in view; a later press drops it only if
                    // it allows dropping.
                    if (!isLatched) {
                        isLatched = true;
                    } else {
                        if (latchedObject.CanDrop) {
                            latchedObject.Drop();
                            isLatched = false;
                        }
                    }
                }

                // Run stays on from LeftShift down until LeftShift up.
                if (Input.GetKeyDown(KeyCode.LeftShift)) {
                    run = true;
                } else if (Input.GetKeyUp(KeyCode.LeftShift)) {
                    run = false;
                }
            }
        }

        public IEnumerator TransitionToSignPlayer() {
            // Deactivated first so UpdateSim stops. After one frame, the side-view player is
            // re-enabled and puzzle mode is left.
            isActive = false;
            yield return null;

            PlayerMotorBest.DisableMovement(false);
            PuzzleMode.ExitPuzzleMode(false);
        }

        public IEnumerator TransitionToFPC() {
            // The reverse order: the side-view player is frozen a frame before this controller
            // becomes active.
            PlayerMotorBest.DisableMovement(true);
            yield return null;

            isActive = true;
            PuzzleMode.EnterPuzzleMode(true);
        }

        /// <summary>
        /// pos is an offset, not a target. The camera is shifted by the same amount so its
        /// smoothing does not sweep across the jump.
        /// </summary>
        public void Teleport(Vector3 pos) {
            transform.position += pos;
            cam.transform.position += pos;
        }

        void LateUpdate() {
            // Position is damped toward the head minus the rotated offset. Rotation uses
            // smoothTimeRot as a per-frame Lerp fraction, not a time.
            if (isActive) {
                //// Position
                cam.transform.position = Vector3.SmoothDamp(cam.transform.position, head.position - head.rotation * offset, ref vel, smoothTimePos);
                //// Rotation
                cam.transform.rotation = Quaternion.Lerp(cam.transform.rotation, Quaternion.LookRotation(head.TransformDirection(Vector3.forward)), smoothTimeRot);
            }
        }

        public void UpdateSim(float dt) {
            if (isActive) {
                FindObjectsInView();

                angle += new Vector3(-Input.GetAxis("Mouse Y"), Input.GetAxis("Mouse X"), 0) * mouseSensitivity;

                // Keeps yaw in range; 365 becomes 5 and -10 becomes 350.
                if (angle.y > 360) {
                    angle.y -= 360;
                } else if (angle.y < 0) {
                    angle.y += 360;
                }

                angle.x = Mathf.Clamp(angle.x, verticalAngleClampMin, verticalAngleClampMax);

                transform.localRotation = Quaternion.Euler(0, angle.y, 0);
                head.localRotation = Quaternion.Euler(angle.x, 0, 0);

                // Only vertical velocity carries between steps; horizontal motion is rebuilt from
                // input every step.
                velocity.x = velocity.z = 0;

                // Grounded check
                if (Physics.Raycast(transform.position, Vector3.down, out hits, feetLength, layerMask)) {
                    isGrounded = true;
                    surfaceNormal = hits.normal;

                    Debug.DrawRay(transform.position, hits.normal * 50, Color.red);
                } else {
                    isGrounded = false;
                    surfaceNormal = Vector3.up;
                }

                // Movement velocity
                Vector3 moveInput = new Vector3(Input.GetAxisRaw("Horizontal"), 0, Input.GetAxisRaw("Vertical"));
                // Normalising stops diagonal input from being faster. It also makes
                // moveInput.magnitude 1 or 0, so the multiply below zeroes motion when there is no
                // input.
                moveInput.Normalize();

                // Translate velocity into local scene
                Vector3 moveVelocity = transform.TransformDirection(moveInput);

                // The two cross products remove the part of the move along the surface normal,
                // leaving motion in the ground plane. On flat ground the length stays 1; on slopes
                // it gets shorter.
                Vector3 experimentalUp90 = Vector3.Cross(surfaceNormal, moveVelocity);
                moveVelocity = Vector3.Cross(experimentalUp90, surfaceNormal);

                moveVelocity *= moveSpeed * dt * moveInput.magnitude;

                if (run) {
                    moveVelocity *= runMultiplier;
                }

                // Jump velocity
                if (isGrounded) {
                    // Grounded steps discard vertical speed, so a jump is only consumed while
                    // grounded.
                    velocity.y = 0f;
                    if (jump) {
                        velocity.y = jumpForce * dt;
                        jump = false;
                    }
                } else {
                    velocity.y += dt * dt * gravity;
                }

                Collider[] colliders = Physics.OverlapSphere(transform.position, capCollider.radius, layerMask);

                foreach (Collider c in colliders) {
                    // If we're still colliding with ourself
                    if (c.gameObject == gameObject) continue;

                    // Closest point to the center
                    Vector3 closest = c.ClosestPoint(transform.position);

                    Vector3 dirToZero = closest - transform.position;
                    // Moves the body out by the penetration depth: with radius 0.5 and a closest
                    // point 0.3 away, it is pushed 0.2 units away from that point.
                    Vector3 change = dirToZero.normalized * -(capCollider.radius - (dirToZero).magnitude);

                    moveVelocity += change;
                }

                transform.position += velocity + moveVelocity;

                UpdateLatchedObject(velocity + moveVelocity);
            }
        }

        /// <summary>
        /// Casts from the screen centre up to maxReach on the Player/Trigger layer. If nothing
        /// tagged FPC_Movable is hit, inReach and latchedObject are cleared. Nothing here assigns a
        /// new object.
        /// </summary>
        public void FindObjectsInView() {
            // Don't look for objects if one is latched
            if (isLatched)
                return;

            // http://answers.unity3d.com/questions/1067124/unity-raycasts-how-do-you-make-it-ignore-the-rayca.html
            Ray r = cam.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0));

            if (!(Physics.RaycastNonAlloc(r, viewHits, maxReach, 1 << LayerMask.NameToLayer("Player/Trigger")) > 0 && viewHits[0].collider.tag == "FPC_Movable")) {
                inReach = false;
                latchedObject = null;
            }
        }

        public void UpdateLatchedObject(Vector3 delta) {
        }

        public void OnTriggerEnter(Collider other) {
            // Cursor locking follows the portal volume even while inactive; the level switch below
            // only runs when active.
            if (other.tag == "FPC_Portal") {
                inPuzzleVolume = true;

                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }

            if (!isActive)
                return;

            // If it's the puzzle volume for the maze
            if (other.tag == "FPC_Portal") {
                LevelImproved l = other.transform.parent.GetComponent<LevelImproved>();

                if (l) {
                    Debug.Log(l.status);
                    // Switch to its layers
                    if (l.status == LevelImproved.Status.loaded) {
                        Debug.Log(l.name);
                        LevelImproved.SetActiveLevel(l, false);
                        GameManager.SpawnPlayer();

                        PuzzleMode.EnterPuzzleMode(true);
                    }
                } else {
                    Debug.LogWarning("FPC_Portal isn't a child of a level!");
                }
            }
        }

        public void OnTriggerExit(Collider other) {
            // Leaving the volume frees the cursor. When active, the game state is set to FPC and
            // puzzle mode is exited.
            if (other.tag == "FPC_Portal") {
                inPuzzleVolume = false;

                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }

            if (!isActive)
                return;

            // If it's the puzzle volume for the maze
            if (other.tag == "FPC_Portal") {
                LevelImproved l = other.transform.parent.GetComponent<LevelImproved>();

                if (l) {
                    Debug.Log(l.name);
                    GameManager.SetGameState(GameState.FPC);

                    PuzzleMode.ExitPuzzleMode(false);
                } else {
                    Debug.LogWarning("FPC_Portal isn't a child of a level!");
                }
            }
        }

        /* IUpdatable */
        public void Lerp(float alpha) {

        }

        public void Restore() {

        }
        /* IUpdatable */
    }
}
