/*
 * Runs first-person mode around one static instance. It registers the controller's simulation step
 * and its own frame step with TimeManager, and moves the camera from the head each LateUpdate.
 * Each frame it casts one ray from the screen centre to find the viewed object and decides whether
 * a movable or interactable object is within hand reach. While a movable is held, it picks an
 * empty grid cell to drop it on. The Interact button acts on those in-reach targets, and static
 * setters and transitions let other systems steer the mode once Awake has set the instance.
 */
using System.Collections;
using Rewired;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace AlriVex
{
    public class FirstPersonController_Brain : MonoBehaviour
    {
        public FirstPersonControllerUpdated controller;
        public Animator animator;
        public Transform hands;
        public bool inPuzzleVolume;

        public Camera hudCamera;
        /// <summary>
        /// Fetched from CameraFollow in Start and used for the screen-centre rays.
        /// </summary>
        private Camera cam;

        /// <summary>
        /// Ray length in world units for both the view cast and the ground cast.
        /// </summary>
        private int viewReach = 5;
        /// <summary>
        /// Maximum distance for an object or drop cell to count as reachable.
        /// </summary>
        private float handReach = 3.5f;

        /// <summary>
        /// The viewed field holds what the centre ray points at; the in-reach field holds that
        /// object only while it is close enough, and the Interact button uses the in-reach one.
        /// </summary>
        public I3DInteractable viewedObject_Interact;
        public I3DInteractable inReachObject_Interact;

        /// <summary>
        /// Same viewed and in-reach split for movables; a held movable reports IsInteracting.
        /// </summary>
        public I3DInteractable viewedObject_Move;
        public I3DInteractable inReachObject_Move;

        public LayerMask pickupMask;
        public LayerMask dropMask;

        public PostProcessLayer postProcessLayer;

        public static FirstPersonController_Brain instance;
        /// <summary>
        /// Last value given to SetVelocityClamp, kept next to the controller's own copy.
        /// </summary>
        public static Vector3 clampDirection;

        /// <summary>
        /// When set, the HUD camera copies the followed camera's pose after each render.
        /// </summary>
        public bool follow;
        public Vector3 offset;

        #region Awake, start and update

        public void Awake()
        {
            instance = this;
            HudCameraVisible(false);
        }

        private void Start()
        {
            cam = CameraFollow.GetCamera();
            controller.cam = cam;

            ScreenUtility.instance.cameras.Add(hudCamera);
        }

        [ConsoleCommand("HUDPostProcessing")]
        public static void HUDPostProcessing(bool value)
        {
            instance.postProcessLayer.enabled = value;
        }

        private void OnEnable()
        {
            // Paired with the removals in OnDisable, so a disabled brain stops stepping the
            // controller.
            TimeManager.AddToUpdate(controller.UpdateSim, true);
            TimeManager.AddToUpdate(UpdateFrame, true);

            CameraFollow.OnCameraAfterRender += OnCameraAfterRender;
        }

        private void OnDisable()
        {
            TimeManager.RemoveFromUpdate(controller.UpdateSim);
            TimeManager.RemoveFromUpdate(UpdateFrame);

            CameraFollow.OnCameraAfterRender -= OnCameraAfterRender;
        }

        #endregion

        #region Variable Setters

        public static void SetVelocityClamp(Vector3 v)
        {
            instance.controller.clamp = clampDirection = v;
        }

        public static void SetMovespeed(float speed)
        {
            instance.controller.moveSpeed = speed;
        }

        public static void SetControllerActive(bool active)
        {
            instance.controller.SetControllerActive(active);
        }

        #endregion

        #region Animation

        /// <summary>
        /// Only the armsup and armsdown triggers also play a sound.
        /// </summary>
        public static void TriggerAnimation(string triggerName)
        {
            instance.animator.SetTrigger(triggerName);
            if (triggerName == "armsup")
            {
                ContentManager_Audio.SetEvent("Gameboy_Recieve", true);
            }
            else if (triggerName == "armsdown")
            {
                ContentManager_Audio.SetEvent("Gameboy_Send", true);
            }
        }
        
        public static void SetFloatAnimation(string name, float value)
        {
            instance.animator.SetFloat(name, value);
        }
        #endregion

        #region 2D UI and camera Adjustments

        /// <summary>
        /// Hiding moves the HUD camera 2 units up in its parent's space instead of disabling it;
        /// showing returns it to the parent's origin.
        /// </summary>
        public static void HudCameraVisible(bool visible)
        {
            if (visible)
            {
                instance.hudCamera.transform.localPosition = Vector3.zero;
            }
            else
            {
                instance.hudCamera.transform.localPosition = Vector3.up * 2.0f;
            }
        }

        public void LateUpdate()
        {
            // The head drives the camera only in FPC state with an active controller.
            if (GameManager.GetGameState() == GameState.FPC && controller.IsActive)
            {
                controller.UpdateCamera(offset);
            }
        }

        public void OnCameraAfterRender()
        {
            if (follow)
            {
                hudCamera.transform.position = CameraFollow.GetPosition();
                hudCamera.transform.rotation = CameraFollow.GetRotation();
            }
        }

        #endregion

        #region I3DInteractable

        /// <summary>
        /// Interact(Transform) gets the hands transform to use or pick up an object;
        /// Interact(Vector3) gets a drop cell and does nothing unless overridden. InteractPosition
        /// is the point that reach is measured from.
        /// </summary>
        public abstract class I3DInteractable : MonoBehaviour
        {
            public abstract bool IsInteracting { get; }

            public abstract Vector3 InteractPosition { get; }

            public abstract void Interact(Transform t);

            public virtual void Interact(Vector3 p)
            {
            }
        }

        #endregion

        /// <summary>
        /// Update the FPC, is also the main entry point when in FPC mode.
        /// </summary>
        private void UpdateFrame(float step)
        {
            if (GameManager.GetGameState() != GameState.FPC)
                return;

            if (controller.IsActive)
            {
                // The press acts on targets found by the previous frame's FindObjectsInView, which
                // runs after this.
                if (InputManager.GetButtonDown("Interact"))
                {
                    //Is the mouse cursor inside of a Interactable locked volume
                    if (inReachObject_Interact != null)
                    {
                        inReachObject_Interact.Interact(hands);
                    }

                    //IS the mouse cursor inside of a movable scripted object
                    if (inReachObject_Move != null)
                    {
                        // A held movable is placed only when a drop cell is chosen, where zero
                        // groundPos means none; an unheld one is picked up into the hands.
                        if (inReachObject_Move.IsInteracting)
                        {
                            if (groundPos != Vector3.zero) 
                            {
                                inReachObject_Move.Interact(groundPos);
                            }
                        }
                        else
                        {
                            inReachObject_Move.Interact(hands);
                        }
                    }
                }

                //Are there any objects directly in view
                FindObjectsInView();
            }

            //End of frame

        }

        /// <summary>
        /// Compares against the viewed movable, so this is true under the view ray even when out of
        /// reach.
        /// </summary>
        public bool IsMoving(I3DInteractable obj)
        {
            return (viewedObject_Move == obj);
        }

        #region InteractableObject

        /// <summary>
        /// Null clears the target, a different object replaces it, and passing the current target
        /// changes nothing.
        /// </summary>
        public void SetInteractableObject(I3DInteractable obj)
        {
            if (obj == null && inReachObject_Interact)
            {
                inReachObject_Interact = null;
            }
            else if (obj != null && inReachObject_Interact != obj)
            {
                inReachObject_Interact = obj;
            }
        }

        #endregion

        #region Movable Object

        /// <summary>
        /// Whats the object that you cant in front of
        /// </summary>
        /// <param name="obj">the object</param>
        public void SetMovableObject(I3DInteractable obj)
        {
            // Same replace-or-clear rule as SetInteractableObject, applied to the movable target.
            if (obj == null && inReachObject_Move)
            {
                inReachObject_Move = null;
            }
            else if (obj != null && inReachObject_Move != obj)
            {
                inReachObject_Move = obj;
            }
        }

        #region Holding Object

        /// <summary>
        /// Vector3.zero means no drop cell; any other value becomes the drop cell.
        /// </summary>
        public void SetGroundPos(Vector3 pos)
        {
            if (pos == Vector3.zero && groundPos != pos)
            {
                groundPos = Vector3.zero;
            }
            else if (pos != Vector3.zero && groundPos != pos)
            {
                groundPos = pos;
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Hand Holding Nothing Function
        /// </summary>
        /// <param name="rayCount">The amount of rays we have recieved</param>
        private void HandsEmpty(int rayCount)
        {
            //We have recieved a ray
            if (rayCount > 0)
            {
                RaycastHit hit = viewHits[0];

                //We have recieved an object tagg with FPC_Movable
                if (hit.collider.tag == "FPC_Movable")
                {
                    // A tagged object without an I3DInteractable yields null, and the code below
                    // then treats it as nothing viewed.
                    I3DInteractable obj = hit.transform.GetComponent<I3DInteractable>();

                    //The object we recieved is different from the shown outline, or we dont already have an object
                    if (viewedObject_Move == null || viewedObject_Move != obj)
                    {
                        viewedObject_Move = obj;
                    }
                }
                else
                {
                    //Something else is in view: the movable last seen stays, out of reach
                    SetMovableObject(null);
                    return;
                }
            }
            else if (viewedObject_Move)
            {
                viewedObject_Move = null;
            }
            // Reach is measured from the player's snapped cell, as drop cells are in InHands.
            if (viewedObject_Move)
            {
                float dist = Vector3.Distance(viewedObject_Move.InteractPosition, PlayerCellPosition());
                if (dist <= handReach)
                {
                    SetMovableObject(viewedObject_Move);
                }
                else
                {
                    SetMovableObject(null);
                }
            }
            else
            {
                SetMovableObject(null);
            }
        }

        /// <summary>
        /// Interact Function
        /// </summary>
        /// <param name="rayCount">The amount of rays we have recieved</param>
        private void Interact(int rayCount)
        {
            //We have recieved a ray
            if (rayCount > 0)
            {
                RaycastHit hit = viewHits[0];

                //We have recieved an object tagg with FPC_Interaction
                if (hit.collider.tag == "FPC_Interact")
                {
                    I3DInteractable obj = hit.transform.GetComponent<I3DInteractable>();

                    //The object we recieved is different from the shown outline, or we dont already have an object
                    if (viewedObject_Interact == null || viewedObject_Interact != obj)
                    {
                        viewedObject_Interact = obj;
                    }
                }
                else
                {
                    // Unlike HandsEmpty, a hit on an untagged object clears the viewed
                    // interactable.
                    viewedObject_Interact = null;
                }
            }
            else if (viewedObject_Interact)
            {
                viewedObject_Interact = null;
            }
            if (viewedObject_Interact)
            {
                // Reach here uses the raw body position, not the cell position.
                float dist = Vector3.Distance(viewedObject_Interact.InteractPosition, transform.position);
                if (dist <= handReach)
                {
                    SetInteractableObject(viewedObject_Interact);
                }
                else
                {
                    SetInteractableObject(null);
                }
            }
            else
            {
                SetInteractableObject(null);
            }
        }

        /// <summary>
        /// The shift is applied before grid lookups and undone after; groundPos stores the cell
        /// without it, and distance checks add it back.
        /// </summary>
        public Vector3 cellOffset = new Vector3(1.0f, 0.0f, 1.0f);
        public Vector3 groundPos = Vector3.zero;
        /// <summary>
        /// With the player at (5,0,5), the grid is queried at (4,0,4) and a returned cell c becomes
        /// c + (1,0,1); a zero result falls back to the raw position.
        /// </summary>
        public Vector3 PlayerCellPosition()
        {
            Vector3 plyPos = MovableObjectGrid.GetCellPos_ForClosestGrid(transform.position - cellOffset);
            if (plyPos == Vector3.zero)
            {
                plyPos = transform.position;
            }
            else
            {
                plyPos += cellOffset;
            }
            return plyPos;
        }

        /// <summary>
        /// Hand Holding Object Function
        /// </summary>
        private void InHands()
        {
            //Find the ground
            //Cast out from the center of screen
            Ray ray = cam.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0.0f));

            //Check for available ground
            int rayCount = Physics.RaycastNonAlloc(ray, groundHits, viewReach, dropMask);

            // Only dropMask layers count, and the single buffered hit decides.
            if (rayCount > 0)
            {
                RaycastHit hit = groundHits[0];
                //Are we hitting terrain
                Debug.DrawRay(hit.point, Vector3.up, Color.red);

                //Check if we have hitting terrain
                Vector3 snappedPos = hit.point;
                // The hit point is shifted by -cellOffset before the grid lookup.
                snappedPos -= cellOffset;
                MovableObjectGrid grid = MovableObjectGrid.GetGrid(snappedPos);
                
                // A drop is offered only on an existing grid whose cell at the shifted point is
                // empty.
                if (grid && grid.GetCellType(snappedPos) == MovableObjectGrid.CellType.empty)
                {
                    snappedPos = grid.GetCellPos(snappedPos);
                    Debug.DrawRay(snappedPos + new Vector3(1.0f, 0.0f, 1.0f), Vector3.up, Color.green);

                    Vector3 plyPos = PlayerCellPosition();

                    Debug.DrawRay(plyPos, Vector3.up, Color.yellow);
                    // Both sides of this comparison carry the offset; beyond handReach the drop
                    // cell is cleared.
                    if (Vector3.Distance(snappedPos + cellOffset, plyPos) <= handReach)
                    {
                        SetGroundPos(snappedPos);
                    }
                    else
                    {
                        SetGroundPos(Vector3.zero);
                    }
                }
                else
                {
                    SetGroundPos(Vector3.zero);
                }
            }
            else
            {
                SetGroundPos(Vector3.zero);
            }
        }

        /// <summary>
        /// One-slot buffers reused every frame, so each cast reports at most one hit.
        /// </summary>
        private RaycastHit[] viewHits = new RaycastHit[1];
        private RaycastHit[] groundHits = new RaycastHit[1];

        /// <summary>
        /// Get the object that the center of the screen is over
        /// </summary>
        public void FindObjectsInView()
        {
            //The amount of rays we have
            int rayCount = -1;

            //Cast out from the center of screen
            Ray ray = cam.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0.0f));

            //Find an object towards the mouse cursor
            rayCount = Physics.RaycastNonAlloc(ray, viewHits, viewReach, pickupMask, QueryTriggerInteraction.Ignore);

            //Are we holding an object
            if (viewedObject_Move && viewedObject_Move.IsInteracting)
            {
                //We are holding an object
                InHands();
            }
            else
            {
                //We are not holding an object
                HandsEmpty(rayCount);
            }

            // The interactable search runs whether or not a movable is held; the branch above only
            // chooses between finding a movable target and finding a drop cell.
            Interact(rayCount);

            //Are we close enough to intect or pickup an object?
            {
                // && binds tighter than ||, so the ring shows when an interactable is in reach, an
                // in-reach movable is not held, or a held in-reach movable has a drop cell.
                if (inReachObject_Interact ||
            (inReachObject_Move && !inReachObject_Move.IsInteracting ||
            groundPos != Vector3.zero && inReachObject_Move && inReachObject_Move.IsInteracting))
                {
                    Cursor3D.instance.OuterRingReticle(true);
                }
                else
                {
                    Cursor3D.instance.OuterRingReticle(false);
                }
            }
        }

        public static void TransitionToSignLevel(Transform point, bool playAnimations)
        {
            if (playAnimations)
            {
                // The coroutine runs on the instance, so the switch happens 0.75 seconds after the
                // arms-down animation starts.
                instance.StartCoroutine(instance.TransitionToSignLevel_Anim(point));
            }
            else
            {
                instance.TransitionToSignLevel_Internal(point);
            }
        }

        private IEnumerator TransitionToSignLevel_Anim(Transform point)
        {
            TriggerAnimation("armsdown");

            yield return new WaitForSeconds(0.75f);

            TransitionToSignLevel_Internal(point);
        }

        private void TransitionToSignLevel_Internal(Transform point)
        {
            // Clears the camera offset, sets the camera to follow, enters puzzle mode, then moves
            // and deactivates the body and switches the cursor to pointer mode.
            instance.offset = Vector3.zero;
            CameraFollow.instance.cameraMode = CameraFollow.CameraMode.followingPlayer;
            PuzzleMode.EnterPuzzleMode(true);
            controller.SetPosAndRot(point);
            controller.SetControllerActive(false);

            Cursor3D.instance.SetMode(Cursor3D.CursorMode.cursor);
        }

        public static void TransitionToFPC(Transform point, bool playAnimations)
        {
            if (playAnimations)
            {
                TriggerAnimation("armsup");
            }

            // The animation is only triggered; the state change, move and activation happen at
            // once.
            GameManager.SetGameState(GameState.FPC);
            instance.controller.SetPosAndRot(point);
            instance.controller.SetControllerActive(true);
        }

        public static void TransitionToPoint(Transform point, bool playAnimations)
        {
            if (playAnimations)
            {
                TriggerAnimation("armsdown");
            }

            CameraFollow.instance.cameraMode = CameraFollow.CameraMode.followingPlayer;
            CameraFollow.SetPosition(point.position, true);
            CameraFollow.SetRotation(point.eulerAngles, true);
            // The body stays where it is; deactivating stops LateUpdate from overriding the camera
            // just placed at point.
            instance.controller.SetControllerActive(false);
        }
    }
}
