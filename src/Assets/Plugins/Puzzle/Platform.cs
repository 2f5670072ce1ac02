/*
 * A platform whose sprite, collider and right end cap stretch to `length` units, and whose end
 * caps are shown according to endCapState. While active, holding down while grounded on this
 * platform clears the player bit from its upward collisions, so the player falls through. Invoke
 * restores the bit after disableTime seconds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlriVex
{
    public class Platform : Actionable
    {
        public SpriteRenderer sprite;

        public BoxCollider2D platformCollider;

        [SaveField(11, "EC")] public int endCapState;

        [SaveField(10, "L")] public int length = 1;

        public const float MINIMUM_GROUNDTIME = 0.05f;

        public GameObject endCapL;

        public GameObject endCapR;

        public float disableTime = 0.2f;

        /// <summary>
        /// Labels for the endCapState values, index-aligned with the cases 0 to 3 in UpdateEndCaps.
        /// </summary>
        public static List<string> endCapStateString = new() { "Both", "Left", "Right", "None" };

        public override void EntityStart()
        {
            base.EntityStart();

            UpdateLength();
            UpdateEndCaps();
        }

        public void UpdateEndCaps()
        {
            // Values outside 0 to 3 leave both caps as they are.
            switch (endCapState)
            {
                case 0:
                    endCapL.SetActive(true);
                    endCapR.SetActive(true);
                    break;
                case 1:
                    endCapL.SetActive(true);
                    endCapR.SetActive(false);
                    break;
                case 2:
                    endCapL.SetActive(false);
                    endCapR.SetActive(true);
                    break;
                case 3:
                    endCapL.SetActive(false);
                    endCapR.SetActive(false);
                    break;
            }
        }

        public void UpdateLength()
        {
            Vector3 rightPos = endCapR.transform.localPosition;

            sprite.size = new Vector2(length, sprite.size.y);
            platformCollider.size = new Vector2(length, platformCollider.size.y);
            // The offset is half the length, so the collider spans local x 0 to length. For
            // example, length 3 gives size 3, offset 1.5 and the right cap at x 3.1.
            platformCollider.offset = new Vector2(length * 0.5f, platformCollider.offset.y);

            endCapR.transform.localPosition = new Vector3(length + 0.1f, rightPos.y, 0f);
        }

        public override void UpdateInput()
        {
            if (isActivated) PressedDown();
        }

        private void PressedDown()
        {
            // The drop-through needs four conditions. Down is held, the player landed more than
            // 0.05 s ago, the collider nearest the player's feet is this platform's first
            // collider, and the player is grounded.
            if (InputManager.GetNegativeButton("Move Vertical") &&
                Time.time - PlayerMotorBest.instance.landedGroundTime > MINIMUM_GROUNDTIME
                && PlayerMotorBest.ClosestToFeetInstanceID_Any() ==
                myDynamicObject.myCollider[0].gameObject.GetInstanceID() && PlayerMotorBest.IsGrounded())
            {
                DisablePlatformPlayer();
                // Invoke looks the method up by its string name, so renaming EnablePlatformPlayer
                // stops the collision from ever being restored.
                Invoke("EnablePlatformPlayer", disableTime);
            }
        }

        private void DisablePlatformPlayer()
        {
            myDynamicObject.collisionUp &= ~PhysicsCat.player;
        }

        private void EnablePlatformPlayer()
        {
            myDynamicObject.collisionUp |= PhysicsCat.player;
        }

        public override void OnDestroyProp()
        {
            base.OnDestroyProp();
            // A destroyed platform returns to length 1, and its sprite and collider are resized to
            // match.
            length = 1;
            UpdateLength();
        }
    }
}
