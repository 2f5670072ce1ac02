/*
 * A carryable physics piece that the player picks up, drops, plugs in, unplugs, and can destroy
 * and reset. UpdateInput passes PickupCallback or DropCallback to Hands.RequestInteract. Those
 * callbacks flip the saved grabbed flag and switch the dynamic object between a kinematic,
 * collision-free carried state and a free movable state. While the piece is grabbed, UpdateSim
 * moves it toward Hands.HeldPosition, and during a portal transit it snaps it there instead. The
 * trigger callbacks maintain inReach. EntityStart replays the saved isDestroyed and grabbed flags
 * to restore a hidden or held piece.
 */
using UnityEngine;
using System.Collections.Generic;

namespace AlriVex
{
    public class ComponentPiece : Movable
    {
        [SaveField(10, "I")] public int index = 0;                              //The index the component corresponds to in the list of sprites
        [SaveField(11, "ID")] public Property<bool> isDestroyed;                //Whether the component has been destroyed
        [SaveField(12, "IG")] public Property<bool> grabbed;                    //Whether the Player has grabbed the component
        
        /// <summary>
        /// Shows componentsList[index] and is toggled by Plug and Unplug. The separate sprite field
        /// is the one DisableAndHide toggles.
        /// </summary>
        public SpriteRenderer spriteRenderer;
        /// <summary>
        /// Indexed by the saved index, so index must lie within this array or UpdateComponent
        /// throws.
        /// </summary>
        public Sprite[] componentsList;
        public SpriteRenderer sprite;
        public BoxCollider2D boxCollider;
        public Collider2D triggerCollider;
        /// <summary>
        /// Not saved. It is true while the piece is plugged in, which makes UpdateInput ignore the
        /// interact button.
        /// </summary>
        public bool isConnected;
        
        //------------------------------------------------------------------------

        public ComponentPiece()
        {

        }

        public override bool CanSaveMidGame()
        {
            return true;
        }

        public override float DirtyTime
        {
            get
            {
                // Reports 0 while the object is at rest and 1 whenever its velocity is non-zero.
                return this.myDynamicObject.velocity == Vector3.zero ? 0 : 1;
            }
        }

        public override void Activate(bool activate)
        {
            isActivated = activate;
            // Interpolation is on only while the piece is active.
            myDynamicObject.interpolate = activate;
        }

        //------------------------------------------------------------------------

        public override void Init()
        {
            // Fresh Property instances with false values, so a newly placed piece is neither held
            // nor destroyed.
            grabbed = new Property<bool>(false);
            isDestroyed = new Property<bool>(false);
            index = 0;
        }

        //------------------------------------------------------------------------

        public override void EntityStart()
        {
            base.EntityStart();
            UpdateComponent();

            // Destruction is checked first, so a piece saved as both destroyed and grabbed stays
            // hidden and is not put back in the hands.
            if (isDestroyed.Value)
            {
                DisableAndHide(isDestroyed.Value);
            }
            else if (grabbed.Value)
            {
                // Re-requests a silent pickup so that a piece saved mid-carry starts in the
                // player's hands again.
                Hands.RequestInteract(Hands.InteractType.componentPickup, this, 1.0f, PickupCallback, false);
            }
        }

        public void UpdateComponent()
        {
            spriteRenderer.sprite = componentsList[index];
        }

        public List<string> GetSpriteList()
        {
            List<string> spriteNames = new List<string>();

            for (int i = 0; i < componentsList.Length; i++)
            {
                spriteNames.Add(componentsList[i].name);
            }
            return spriteNames;
        }

        public void Unplug(Prop p)
        {
            // Marks the piece as in reach so the following pickup and the UpdateSim follow logic
            // treat the player as touching it.
            inReach = true;
            PickupCallback(true);
            Vector3 pos = (Vector3)Hands.HeldPosition();
            // Keeps the piece's own depth; only x and y come from the hands.
            pos.z = transform.position.z;
            myDynamicObject.SetPosition(pos);
            spriteRenderer.enabled = true;
            isConnected = false;

            Debug.Log("Unplug");
        }

        public void Plug(Prop p)
        {
            // Runs the silent drop first because it clears IsKinematic. The next line must come
            // after it to turn kinematic back on, so the plugged piece does not fall.
            DropCallback(false);
            myDynamicObject.IsKinematic = true;
            spriteRenderer.enabled = false;
            isConnected = true;

            Debug.Log("Plug");
        }

        //------------------------------------------------------------------------
        
        public void PickupCallback(bool playsound)
        {
            grabbed.Value = true;
            myDynamicObject.IsKinematic = true;
            // The carried layer and an empty collision mask stop the held piece from colliding
            // with anything while it follows the hands.
            myDynamicObject.layer = PhysicsCat.carried;
            myDynamicObject.SetAllCollisionMask(PhysicsCat.none);

            Hands.PickupProp(this, playsound);
        }

        //------------------------------------------------------------------------

        public void DropCallback(bool playsound)
        {
            grabbed.Value = false;
            myDynamicObject.IsKinematic = false;
            myDynamicObject.layer = PhysicsCat.movable;
            // Restores the masks that PickupCallback cleared.
            myDynamicObject.ResetCollisionMasks();

            Hands.DropProp(playsound);
        }

        //------------------------------------------------------------------------

        public override void UpdateInput()
        {
            if (isActivated == false || isDestroyed.Value == true)
                return;

            CheckInReach();

            // Interact toggles between pickup and drop. It is ignored during a portal transit or
            // while the piece is plugged in.
            if (inReach && InputManager.GetButtonDown("Interact") && inTransit == false && !isConnected)
            {
                if (!grabbed.Value)
                {
                    Hands.RequestInteract(Hands.InteractType.componentPickup, this, 1.0f, PickupCallback, true);
                }
                else
                {
                    Hands.RequestInteract(Hands.InteractType.componentDrop, this, 1.0f, DropCallback, true);
                }
            }
        }

        //------------------------------------------------------------------------
        
        public override void UpdateSim()
        {
            if (isActivated == false || isDestroyed.Value == true)
                return;

            // During a transit the piece is placed directly at the held position. Otherwise a
            // grabbed piece in reach is moved by the remaining offset each step.
            if (inTransit)
            {
                Vector3 pos = (Vector3)Hands.HeldPosition();
                pos.z = transform.position.z;
                myDynamicObject.SetPosition(pos);
            }
            else if (grabbed.Value && inReach)
            {
                Vector3 pos = (Vector3)Hands.HeldPosition();
                pos.z = transform.position.z;
                myDynamicObject.Translate(pos - transform.position);
            }
        }

        //------------------------------------------------------------------------

        public override void EnteringPortal(Vector3 direction)
        {
            inTransit = true;
        }

        //------------------------------------------------------------------------

        public override void ExitingPortal(Vector3 direction)
        {
            // Only an exit along the z axis, where |z| is exactly 1, snaps the piece to the hands.
            // Other directions just end the transit.
            if (Mathf.Abs(direction.z) == 1)
            {
                Vector3 pos = (Vector3)Hands.HeldPosition();
                pos.z = transform.position.z;
                myDynamicObject.SetPosition(pos);
            }

            inTransit = false;
        }

        //------------------------------------------------------------------------

        private void OnTriggerStay2D(Collider2D other)
        {
            if (other.tag == "Player")
            {
                inReach = true;
            }
        }

        //------------------------------------------------------------------------

        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.tag == "Player")
            {
                inReach = false;

                // Walking away from a held piece drops it with sound, except while it is passing
                // through a portal.
                if (grabbed.Value && inTransit == false)
                {
                    DropCallback(true);
                }
            }
        }

        //------------------------------------------------------------------------

        private void DisableAndHide(bool value)
        {
            // Passing false undoes every change the true branch makes.
            if (value)
            {
                sprite.enabled = false;
                boxCollider.enabled = false;
                triggerCollider.enabled = false;
                myDynamicObject.IsKinematic = true;
            }
            else
            {
                sprite.enabled = true;
                boxCollider.enabled = true;
                triggerCollider.enabled = true;
                myDynamicObject.IsKinematic = false;
            }
        }

        //------------------------------------------------------------------------

        public override void Function(Prop returnProp)
        {
            isDestroyed.Value = true;
            DisableAndHide(true);

            if (grabbed.Value)
            {
                // Releases the piece from Hands directly instead of through DropCallback, because
                // the piece is already hidden and kinematic. grabbed is then cleared below.
                Hands.DropProp(false);
            }

            inReach = false;
            grabbed.Value = false;
        }

        //------------------------------------------------------------------------

        protected override void HardResetProp()
        {
            base.HardResetProp();

            // Undoes Function's destruction and hiding first. A held piece is then dropped
            // silently.
            isDestroyed.Value = false;
            DisableAndHide(false);

            if (grabbed.Value)
            {
                DropCallback(false);
            }

            sprite.transform.rotation = Quaternion.Euler(Vector3.zero);
            // These lines reapply the free movable state even when the piece was not grabbed,
            // because Plug or a destroyed state could have left it kinematic.
            this.myDynamicObject.IsKinematic = false;
            this.myDynamicObject.layer = PhysicsCat.movable;
            this.myDynamicObject.ResetCollisionMasks();

            inReach = false;
            isConnected = false;
        }

        //------------------------------------------------------------------------

        public override void OnDestroyProp()
        {
            base.OnDestroyProp();
            // Destroying the prop also runs the full reset, so it ends unhidden, released and
            // unplugged.
            HardResetProp();
        }
    }
}
