/*
 * Keeps a saved open or closed flag for a door and mirrors it onto the collider, the animator and
 * the sprite's facing. Every change to isOpen reaches OpenCloseDoor through the OnChanged
 * callback, which EntityStart assigns before calling Changed on the property, so that call can
 * apply the stored state. A player who walks in holding a Key while the door is closed spends the
 * key and toggles the door open. Resets return the flag to its starting value.
 */
using UnityEngine;

namespace AlriVex
{
    public class Door : Actionable
    {
        public Animator animator;

        [SaveField(10, "IO")]
        public Property<bool> isOpen;

        public BoxCollider2D boxCollider;

        public override bool CanSaveMidGame()
        {
            return true;
        }

        public override bool Changed()
        {
            return isOpen.IsDifferent;
        }

        public override void Init()
        {
            base.Init();
            isOpen = new Property<bool>(false);
        }

        public bool IsDoorOpen()
        {
            return isOpen.Value;
        }
        
        void OpenCloseDoor(bool value)
        {
            if (value)
            {
                // Mathf.Sign gives 1 for zero or more, so with the player at x 5 and the door at x
                // 3 the sign is 1 and the sprite is flipped; a player standing exactly level also
                // flips it.
                float sign = Mathf.Sign(PlayerMotorBest.GetPosition().x - transform.position.x);

                spriteRenderers[0].flipX = sign == 1;
            }

            // An open door turns off its blocking collider, and a closed one turns it back on.
            boxCollider.enabled = !value;
            animator.SetBool("doorOpen", value);
        }

        public override void Activate(bool activate)
        {
            isActivated = activate;
        }

        public override void EntityStart()
        {
            base.EntityStart();
            isOpen.OnChanged = OpenCloseDoor;
            isOpen.Changed();
        }

        public override void FunctionSet(Prop callerEntity, bool value)
        {
            // Toggles the same way as Function, whatever value is passed, but plays no sound.
            isOpen.Value = !isOpen.Value;
        }

        /// <summary>
        /// Function toggles the open property
        /// </summary>
        public override void Function(Prop callerPropID)
        {
            isOpen.Value = !isOpen.Value;
            ContentManager_Audio.SetEvent("Door_Open", true);
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if(isActivated && other.tag == "Player")
            {
                // The key only works on a closed door, so touching an open door with a key leaves
                // both unchanged.
                if(Hands.GetHeldPropType() == typeof(Key) && !isOpen.Value)
                {
                    Prop key = Hands.GetHeldProp();
                    // The key is told first with this door as caller, and then Function toggles
                    // the door and plays the opening sound.
                    key.Function(this);
                    this.Function(null);
                }
            }
        }

        protected override void HardResetProp()
        {
            base.HardResetProp();
            isOpen.ResetValue();
        }
        public override void OnDestroyProp()
        {
            base.OnDestroyProp();
            isOpen.ResetValue();
        }
    }
}
