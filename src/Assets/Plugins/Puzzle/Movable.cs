/*
 * Saves and restores the physics body's velocity with the base save data, tracks whether the
 * player can reach the prop and whether it is passing through a portal, and snaps it back to its
 * default position on hard reset.
 */
using UnityEngine;

namespace AlriVex
{
    public class Movable : Actionable
    {
        [Header("Movable")] [SaveField(5, "VEL")] public Property<Vector3> velocity;

        public bool inReach;

        public bool inTransit;

        public override bool Changed()
        {
            // Counts as changed when it has left its default local position or its parent differs.
            return positionDefault.DefaultValue != transform.localPosition || info.parent.IsDifferent;
        }

        public override void PrepSave()
        {
            base.PrepSave();

            if (velocity == null)
                velocity = new Property<Vector3>(myDynamicObject.velocity);
            else
                velocity.Value = myDynamicObject.velocity;
        }

        public override void EntityStart()
        {
            base.EntityStart();

            if (velocity != null) myDynamicObject.velocity = velocity.Value;
        }

        protected void CheckInReach()
        {
            // Reach is cleared while the player is inside a portal, unless the prop is itself in
            // transit.
            if (inReach && !inTransit)
                if (PlayerMotorBest.InPortal)
                    inReach = false;
        }

        public virtual void EnteringPortal(Vector3 direction)
        {
        }

        public virtual void ExitingPortal(Vector3 direction)
        {
        }

        protected override void HardResetProp()
        {
            ResetToDefaultPosition();
        }
    }
}
