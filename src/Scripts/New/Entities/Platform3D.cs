/*
 * 3D platform prop holding a movableObject reference, placed by Prop3D unchanged.
 */
using UnityEngine;

namespace AlriVex
{
    public class Platform3D : Prop3D
    {
        public MovableObjectWorld movableObject;
        public override void UpdateTransform()
        {
            base.UpdateTransform();

        }


    }
}
