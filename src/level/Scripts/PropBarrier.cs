/*
 * Turns a rotatable barrier prop into a one-way wall. Each side of its StaticObject is given the
 * same collision mask, and the side its rotation leaves open is then cleared. The sprite width
 * follows the saved length in whole units. EntityStart applies both the orientation and the length
 * after the base placement.
 */
using UnityEngine;

namespace AlriVex
{
    public class PropBarrier : Prop
    {
        [SaveField(10, "L")]
        public int length = 0;
        public SpriteRenderer spriteRenderer;
        public StaticObject staticObject;


        public override bool CanRotate()
        {
            return true;
        }

        public override void Init()
        {
            // New barriers start one unit long. The field default of 0 applies only before Init.
            length = 1;
        }


        public override void EntityStart()
        {
            base.EntityStart();
            UpdateOrientation();
            UpdateLength();
        }


        public void UpdateOrientation()
        {
            // The angle comes from the world rotation. Only values approximately equal to 0, 90,
            // 180 or 270 open a side, and any other angle leaves all four sides blocking.
            float z = this.transform.eulerAngles.z;

            staticObject.collisionUp = PhysicsCat.none | PhysicsCat.corners | PhysicsCat.door | PhysicsCat.doorSlide |
                                       PhysicsCat.solid | PhysicsCat.imMovingItem | PhysicsCat.eject |
                                       PhysicsCat.corners | PhysicsCat.slide;
            staticObject.collisionDown = PhysicsCat.none | PhysicsCat.corners | PhysicsCat.door | PhysicsCat.doorSlide |
                                         PhysicsCat.solid | PhysicsCat.imMovingItem | PhysicsCat.eject |
                                         PhysicsCat.corners | PhysicsCat.slide;
            staticObject.collisionLeft = PhysicsCat.none | PhysicsCat.corners | PhysicsCat.door | PhysicsCat.doorSlide |
                                         PhysicsCat.solid | PhysicsCat.imMovingItem | PhysicsCat.eject |
                                         PhysicsCat.corners | PhysicsCat.slide;
            staticObject.collisionRight = PhysicsCat.none | PhysicsCat.corners | PhysicsCat.door |
                                          PhysicsCat.doorSlide | PhysicsCat.solid | PhysicsCat.imMovingItem |
                                          PhysicsCat.eject | PhysicsCat.corners | PhysicsCat.slide;

            // Exactly one side is opened: 180 clears up, 0 clears down, 90 clears left and 270
            // clears right.
            if (Mathf.Approximately(z, 180))
                staticObject.collisionUp = PhysicsCat.none;
            else if (Mathf.Approximately(z, 0))
                staticObject.collisionDown = PhysicsCat.none;
            else if (Mathf.Approximately(z, 90))
                staticObject.collisionLeft = PhysicsCat.none;
            else if (Mathf.Approximately(z, 270))
                staticObject.collisionRight = PhysicsCat.none;
        }


        public override void Activate(bool activate)
        {
            isActivated = activate;
        }


        public void UpdateLength()
        {
            // Width in units equals length, so a length of 3 gives a sprite 3 units wide. The
            // height is kept.
            spriteRenderer.size = new Vector2(length, spriteRenderer.size.y);
        }


        public override void OnDestroyProp()
        {
            base.OnDestroyProp();
            // A destroyed barrier returns to the one-unit length that Init gives.
            length = 1;
            UpdateLength();
        }
    }
}
