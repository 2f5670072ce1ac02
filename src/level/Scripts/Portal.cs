/*
 * Drives a portal sign whose door opens either when it is paired with a matching portal through a
 * link or, for pre-connected portals, when it is given a spline. Mode is the main switch: normal
 * portals own a node mesh lent to their sign group, while pre-connected ones skip it and change
 * the door sprite. UpdateConnectionState is the central refresh. It runs after start and on every
 * Spline assignment, and it calls the virtual door hooks that subclasses fill in. OnDestroyProp
 * gives the 3D props back to the sign group and returns the portal to a blank normal state.
 */
using UnityEngine;

namespace AlriVex
{
    public class Portal : Sign
    {
        [Header("Portal")]
        [SaveField(8, "M")]
        public PortalMode mode = PortalMode.normal;

        public enum PortalMode
        {
            normal = 0,
            /// <summary>
            /// Only these two modes are handled: every branch below tests for normal or
            /// preConnnected explicitly.
            /// </summary>
            preConnnected = 3
        }

        public SpriteRenderer doorSpriteRend;
        [SerializeField] protected MeshRenderer nodeMesh;
        public Material node_Connected;
        public Material node_Disconnected;
        public GameObject curvePoint;
        public SpriteRenderer[] portalSprites;
        private LinkPuzzle link;
        private BezierSpline spline;
        public BoxCollider2D trigger;
        public Sprite preconnectedSprite;
        public Sprite normalSprite;
        /// <summary>
        /// Shown read-only in the inspector. It is written from outside and is cleared by
        /// OnDestroyProp.
        /// </summary>
        [ReadOnly] public bool inTransit;
        protected bool doorUnlocked;
        [SaveField(9, "SE")] public bool spritesEnabled = true;

        /// <summary>
        /// Base uniform scale of the node mesh. EnlargeNode multiplies it by 1.5, giving 0.075.
        /// </summary>
        public readonly float nodeSize = 0.05f;


        public override void EntityStart()
        {
            base.EntityStart();
            PortalSpritesEnabled(spritesEnabled);
        }


        public override void EntityAfterStart()
        {
            base.EntityAfterStart();
            SignGroup signGroup = levelImproved.GetSignGroup(info.parent.Value);
            // The curve point is lent to the sign group in every mode, so OnDestroyProp always
            // takes it back.
            signGroup.Use3DProp(curvePoint.transform, transform.localRotation);



            // Only normal portals lend the node mesh. OnDestroyProp checks the same mode before
            // taking it back, so the two must stay paired.
            if (mode == PortalMode.normal)
            {
                signGroup.Use3DProp_NotAttached(nodeMesh.transform);
                UpdateNodeOrientation();
            }

            //if it is a pre-connected portal, figure out it's connection state on start
            //if it is a linkable portal, set it off until it is successfully linked
            UpdateConnectionState();
        }


        public void UpdateNodeOrientation()
        {
            // Turns the node around z to face the open direction while keeping its x and y angles.
            // Up gives -90, down 90, right 180 and left 0. The base zero direction matches no case
            // and leaves the rotation as it is.
            Vector3 openDirection = this.GetOpenDirection;
            if (openDirection == Vector3.up)
            {
                nodeMesh.transform.rotation = Quaternion.Euler(nodeMesh.transform.eulerAngles.x, nodeMesh.transform.eulerAngles.y, -90);
                return;
            }
            if (openDirection == Vector3.down)
            {
                nodeMesh.transform.rotation = Quaternion.Euler(nodeMesh.transform.eulerAngles.x, nodeMesh.transform.eulerAngles.y, 90);
                return;
            }
            if (openDirection == Vector3.right)
            {
                nodeMesh.transform.rotation = Quaternion.Euler(nodeMesh.transform.eulerAngles.x, nodeMesh.transform.eulerAngles.y, 180);
                return;
            }
            if (openDirection == Vector3.left)
            {
                nodeMesh.transform.rotation = Quaternion.Euler(nodeMesh.transform.eulerAngles.x, nodeMesh.transform.eulerAngles.y, 0);
            }
        }


        public Transform Node => nodeMesh.transform;


        /// <summary>
        /// Zero in the base class. CanConnect sums two of these, so subclasses return a direction
        /// to be matched with its opposite.
        /// </summary>
        public virtual Vector3 GetOpenDirection => Vector3.zero;


        public bool CanConnect(Portal otherPortal)
        {
            // Fails for the same portal, for different runtime types, or when the two directions
            // don't cancel out. For example, up plus down gives zero and connects, while up plus
            // up gives (0,2,0) and does not. Two zero directions always cancel.
            return !(this == otherPortal || GetType() != otherPortal.GetType() ||
                     GetOpenDirection + otherPortal.GetOpenDirection != Vector3.zero);
        }


        public bool IsUnlocked => doorUnlocked;


        /// <summary>
        /// A Unity object test, so a destroyed link counts as unlinked.
        /// </summary>
        public bool IsLinked => link ? true : false;


        public BezierSpline Spline
        {
            get => spline;
            set
            {
                spline = value;
                // Any spline change, including null, refreshes the door at once. Setting Link
                // below does not, so a call to UpdateConnectionState has to follow it.
                UpdateConnectionState();
            }
        }


        public LinkPuzzle Link
        {
            get => link;
            set => link = value;
        }


        public void PortalSpritesEnabled(bool value)
        {
            for (int i = 0; i < portalSprites.Length; i++)
                portalSprites[i].enabled = value;
        }


        public virtual void SetPortalMode(PortalMode mode)
        {
            // The door sprite is chosen before mode is stored. No connection refresh happens here.
            if (mode == PortalMode.preConnnected)
                doorSpriteRend.sprite = preconnectedSprite;
            else
                doorSpriteRend.sprite = normalSprite;
            this.mode = mode;
        }


        public PortalMode GetPortalMode()
        {
            return mode;
        }
        
        
        public void EnlargeNode(bool enlarge)
        {
            if(enlarge) 
                nodeMesh.transform.localScale = nodeSize * 1.5f * Vector3.one;
            else 
                nodeMesh.transform.localScale = nodeSize * Vector3.one;
        }
        
        public override void HidePuzzleGraphics(bool hide)
        {
            // Pre-connected portals ignore hide requests entirely, including the base sprites.
            if (mode == PortalMode.normal)
            {
                base.HidePuzzleGraphics(hide);
                nodeMesh.enabled = !hide;
            }
        }


        public virtual void UpdateConnectionState()
        {
            // A pre-connected door depends only on whether a spline is assigned.
            if (mode == PortalMode.preConnnected)
            {
                //open door
                if (spline)
                    SetDoorState(true);
                //close door
                else
                    SetDoorState(false);
            }
            else if (mode == PortalMode.normal)
            {
                // The node colour shows whether this side of the link is attached, whatever state
                // the other side is in.
                if (link && link.SideConnected(this))
                    SetDoorConnectionState(true);
                else
                    SetDoorConnectionState(false);

                // The node stays enlarged while a link exists but is not yet fully connected.
                if (link && !link.IsFullyConnected)
                {
                    EnlargeNode(true);
                }
                else
                {
                    EnlargeNode(false);
                }
                // The door opens only when a link exists and is connected, valid and not disabled.
                // Anything else closes it.
                if (link && link.IsConnected && link.isValid && !link.isDisabled)
                    SetDoorState(true);
                else
                    SetDoorState(false);
            }
        }


        public virtual void SetDoorSprite(bool open)
        {
        }


        public virtual void SetDoorState(bool open)
        {
        }


        protected virtual void SetDoorConnectionState(bool open)
        {
            if (open)
            {
                // Only normal portals receive the connected material. The disconnected material is
                // applied in any mode.
                if (mode == PortalMode.normal)
                    nodeMesh.material = node_Connected;
            }
            else
            {
                nodeMesh.material = node_Disconnected;
            }
        }
        
        public virtual void FinishTransit(float percent)
        {
        }
        
        
        public virtual void SetTransitionPercentage(float percent)
        {
            
        }


        private void OnTriggerEnter2D(Collider2D other)
        {
            // Reacts only while the prop is activated and only to colliders tagged Player.
            if (isActivated && other.tag == "Player")
            {
                MovingToward();
            }
        }
        
        
        public virtual void MovingToward()
        {
            
        }

        #region Puzzle Prop Functions

        public override void OnDestroyProp()
        {
            base.OnDestroyProp();
            SignGroup signGroup = levelImproved.GetSignGroup(info.parent.Value);
            // Props are taken back before the mode reset below, so a pre-connected portal does not
            // try to return a node it never lent.
            signGroup.TakeBack3DProp(curvePoint, transform);

            if (mode == PortalMode.normal)
            {
                signGroup.TakeBack3DProp(nodeMesh.gameObject, transform);
            }

            // Mode is reset before Spline is cleared. As a result, the setter's
            // UpdateConnectionState runs the normal branch and applies the disconnected material
            // and the closed door.
            nodeMesh.enabled = false;
            mode = PortalMode.normal;
            inTransit = false;
            Spline = null;
        }

        #endregion Puzzle Prop Functions
    }
}
