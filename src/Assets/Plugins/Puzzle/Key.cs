/*
 * A carryable key that the player picks up and drops through Hands, that follows the hands while
 * held, and that is used up when its Function runs. Init must create both saved properties before
 * EntityStart reads them. EntityStart then either hides a key already used up or re-requests the
 * pickup for a key saved as held. While the key is held, UpdateInput toggles between pickup and
 * drop requests, and UpdateSim moves the key toward Hands.HeldPosition. HardResetProp undoes every
 * state change made by pickup and use.
 */
using UnityEngine;

namespace AlriVex
{
    // Key Script//

    public class Key : Movable
    {
        [SaveField(10, "ID")]
        public Property<bool> isDestroyed;

        [SaveField(11, "IG")]
        public Property<bool> grabbed;

        public SpriteRenderer sprite;

        public BoxCollider2D boxCollider;

        public Collider2D triggerCollider;

        public override bool CanSaveMidGame()
        {
            return true;
        }

        /// <summary>
        /// Reports 0 while the body's velocity is exactly zero and 1 while it moves at all.
        /// </summary>
        public override float DirtyTime => myDynamicObject.velocity == Vector3.zero ? 0 : 1;

        /// <summary>
        /// Interpolation of the dynamic body is switched together with activation.
        /// </summary>
        public override void Activate(bool activate)
        {
            isActivated = activate;
            myDynamicObject.interpolate = activate;
        }

        public override void Init()
        {
            grabbed = new Property<bool>(false);
            isDestroyed = new Property<bool>(false);
        }

        /// <summary>
        /// A destroyed key is only hidden. A held key re-requests the pickup with sound off, so
        /// loading a save does not play the pickup sound.
        /// </summary>
        public override void EntityStart()
        {
            base.EntityStart();
            if (isDestroyed.Value)
                DisableAndHide(isDestroyed.Value);
            else if (grabbed.Value) Hands.RequestInteract(Hands.InteractType.keyPickup, this, 1, PickupCallback, false);
        }

        /// <summary>
        /// Turns the sprite -90 degrees about z and makes the body kinematic. It also moves the key
        /// to the carried layer with every collision mask cleared, so the key pushes nothing while
        /// carried, then registers it with Hands.
        /// </summary>
        public void PickupCallback(bool playsound)
        {
            sprite.transform.rotation = Quaternion.Euler(new Vector3(0, 0, -90F));
            grabbed.Value = true;
            myDynamicObject.IsKinematic = true;
            myDynamicObject.layer = PhysicsCat.carried;
            myDynamicObject.SetAllCollisionMask(PhysicsCat.none);
            Hands.PickupProp(this, playsound);
        }

        /// <summary>
        /// Reverses each step of PickupCallback, so the key lies flat again, is dynamic, and
        /// collides on the movable layer.
        /// </summary>
        public void DropCallback(bool playsound)
        {
            sprite.transform.rotation = Quaternion.Euler(Vector3.zero);
            grabbed.Value = false;
            myDynamicObject.IsKinematic = false;
            myDynamicObject.layer = PhysicsCat.movable;
            myDynamicObject.ResetCollisionMasks();
            Hands.DropProp(playsound);
        }

        public override void UpdateInput()
        {
            if (!isActivated || isDestroyed.Value) return;

            CheckInReach();

            if (inReach)
                if (InputManager.GetButtonDown("Interact"))
                {
                    // Interact is ignored during portal travel, so a pickup or drop cannot start
                    // while the key is being carried through a portal.
                    if (inTransit) return;

                    if (!grabbed.Value)
                    {
                        Hands.RequestInteract(Hands.InteractType.keyPickup, this, 1, PickupCallback, true);
                    }
                    else
                    {
                        Hands.RequestInteract(Hands.InteractType.keyDrop, this, 1, DropCallback, true);
                    }
                }
        }

        /// <summary>
        /// While in transit the key is placed directly at the held position. While merely held and
        /// in reach, it is moved by the difference instead. Both paths keep the key's own z, so
        /// only x and y follow the hands.
        /// </summary>
        public override void UpdateSim()
        {
            if (!isActivated || isDestroyed.Value) return;

            if (inTransit)
            {
                Vector3 newPos = Hands.HeldPosition();
                newPos.z = transform.position.z;
                myDynamicObject.SetPosition(newPos);
            }
            else if (grabbed.Value)
            {
                if (inReach)
                {
                    Vector3 newPos = Hands.HeldPosition();
                    newPos.z = transform.position.z;
                    myDynamicObject.Translate(newPos - transform.position);
                }
            }
        }

        public override void EnteringPortal(Vector3 direction)
        {
            inTransit = true;
        }

        public override void ExitingPortal(Vector3 direction)
        {
            // Only a direction whose z component is exactly 1 or -1 re-places the key at the held
            // position before transit ends.
            if (Mathf.Abs(direction.z) == 1f)
            {
                Vector3 newPos = Hands.HeldPosition();
                newPos.z = transform.position.z;
                myDynamicObject.SetPosition(newPos);
            }

            inTransit = false;
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            // inReach is set on every physics step that the Player-tagged collider overlaps the
            // trigger, and it is cleared only in OnTriggerExit2D.
            if (other.tag == "Player") inReach = true;
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.tag == "Player")
            {
                inReach = false;
                // Walking out of reach drops a held key. A key in transit is exempt, so losing the
                // overlap during portal travel does not drop it.
                if (grabbed.Value && !inTransit) DropCallback(true);
            }
        }

        /// <summary>
        /// true hides the sprite, turns off both colliders and makes the body kinematic. false
        /// restores all four.
        /// </summary>
        private void DisableAndHide(bool value)
        {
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

        /// <summary>
        /// Releases the hands directly rather than through DropCallback. The key therefore stays on
        /// the carried layer with masks cleared until HardResetProp.
        /// </summary>
        public override void Function(Prop returnProp)
        {
            isDestroyed.Value = true;
            DisableAndHide(true);
            if (grabbed.Value) Hands.DropProp(false);
            inReach = false;
            grabbed.Value = false;
        }

        protected override void HardResetProp()
        {
            base.HardResetProp();

            isDestroyed.Value = false;
            DisableAndHide(false);
            // This drop covers only a key still held. The lines below restore rotation, layer and
            // masks regardless, which also undoes the carried state that Function leaves behind.
            if (grabbed.Value) DropCallback(false);

            sprite.transform.rotation = Quaternion.Euler(Vector3.zero);
            myDynamicObject.IsKinematic = false;
            myDynamicObject.layer = PhysicsCat.movable;
            myDynamicObject.ResetCollisionMasks();

            inReach = false;
        }

        /// <summary>
        /// Destroying the prop runs a full hard reset after the base handling.
        /// </summary>
        public override void OnDestroyProp()
        {
            base.OnDestroyProp();
            HardResetProp();
        }
    }
}
