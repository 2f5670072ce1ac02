/*
 * A drop-through platform like Platform that a linked actionable can also switch on and off.
 * FunctionSet turns collision on or off, swaps the sprite between lines and dots, and shows or
 * hides the status dot. onRight puts the base, status dot and connection point at the right end
 * instead of the left. Because UpdateBase places them using `length`, EntityStart runs
 * UpdateLength before it. ClearLink and OnDestroyProp both switch the bridge back on.
 */
using UnityEngine;

namespace AlriVex
{
    public class PlatformBridge : Actionable
    {
        public SpriteRenderer sprite;

        public BoxCollider2D platformCollider;

        public Sprite lines;

        public Sprite dots;

        public SpriteRenderer statusDot;

        public Transform statusDotPivot;

        [SaveField(11, "OR")] public bool onRight;

        [SaveField(12, "EC")] public int endCapState;

        [SaveField(10, "L")] public int length = 1;

        /// <summary>
        /// Added to the status-dot pivot's local position to place connectionPoint.
        /// </summary>
        public Vector3 connectionPointOffset = new(0.33f, -0.625f, 0);

        public SpriteRenderer platBase;

        public const float MINIMUM_GROUNDTIME = 0.05f;

        public GameObject endCapL;

        public GameObject endCapR;

        public float disableTime = 0.2f;

        private bool isOn = true;

        public override void EntityStart()
        {
            base.EntityStart();

            UpdateLength();
            UpdateBase();
            UpdateEndCaps();
        }

        public override void ClearLink(Actionable link)
        {
            // Dropping a link turns the bridge back on, so it does not stay switched off with
            // nothing left to switch it.
            base.ClearLink(link);
            EnableDisablePlatform(true);
        }

        public void UpdateEndCaps()
        {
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

        public void UpdateBase()
        {
            Transform baseP = platBase.transform;
            Vector3 pos = baseP.localPosition;

            // On the right, the flipped base sits at x = length and the pivot at length - 0.65.
            // For example, length 4 puts the base at 4, the pivot at 3.35 and the connection point
            // at x 3.68, 0.625 below the pivot. On the left, the base and pivot sit at 0 and the
            // connection point at 0.33.
            if (onRight)
            {
                pos = baseP.localPosition;
                pos.x = length;
                baseP.localPosition = pos;
                platBase.flipX = true;
                pos = statusDotPivot.localPosition;
                pos.x = length - 0.65f;
                statusDotPivot.localPosition = pos;
                connectionPoint.localPosition = pos + connectionPointOffset;
            }
            else
            {
                pos = baseP.localPosition;
                pos.x = 0f;
                baseP.localPosition = pos;
                platBase.flipX = false;
                pos = statusDotPivot.localPosition;
                pos.x = 0f;
                statusDotPivot.localPosition = pos;
                connectionPoint.localPosition = pos + connectionPointOffset;
            }
        }

        public void UpdateLength()
        {
            Vector3 rightPos = endCapR.transform.localPosition;

            sprite.size = new Vector2(length, sprite.size.y);
            platformCollider.size = new Vector2(length, platformCollider.size.y);
            // The collider covers local x 0 to length, and the right cap sits 0.1 past that end.
            platformCollider.offset = new Vector2(length * 0.5f, platformCollider.offset.y);

            endCapR.transform.localPosition = new Vector3(length + 0.1f, rightPos.y, 0f);
        }

        public override void UpdateInput()
        {
            if (isActivated) PressedDown();
        }

        private void PressedDown()
        {
            // Uses the same four conditions as Platform. Down is held, the player landed more than
            // 0.05 s ago, this bridge's first collider is nearest the feet, and the player is
            // grounded.
            if (InputManager.GetNegativeButton("Move Vertical") &&
                Time.time - PlayerMotorBest.instance.landedGroundTime > MINIMUM_GROUNDTIME
                && PlayerMotorBest.ClosestToFeetInstanceID_Any() ==
                myDynamicObject.myCollider[0].gameObject.GetInstanceID() && PlayerMotorBest.IsGrounded())
            {
                DisablePlatformPlayer();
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

        /// <summary>
        /// true restores the body's default collision masks. false clears them all, so nothing
        /// collides with the bridge. Either way the sprite, status dot and dirtyTime are updated to
        /// match.
        /// </summary>
        private void EnableDisablePlatform(bool value)
        {
            if (value == true)
                myDynamicObject.ResetCollisionMasks();
            else
                myDynamicObject.SetAllCollisionMask(PhysicsCat.none);

            isOn = value;
            statusDot.enabled = value;
            sprite.sprite = value ? lines : dots;
            dirtyTime = 1f;
        }

        /// <summary>
        /// The switch follows value alone. callerEntity is not consulted.
        /// </summary>
        public override void FunctionSet(Prop callerEntity, bool value)
        {
            EnableDisablePlatform(value);
        }

        public override void OnDestroyProp()
        {
            base.OnDestroyProp();
            // Switching the bridge back on first restores the collision masks that an off state
            // would have cleared.
            EnableDisablePlatform(true);
            length = 1;
            UpdateLength();
        }
    }
}
