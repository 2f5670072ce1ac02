/*
 * A Prop3D subtype holding a MovableObjectWorld reference; UpdateTransform only calls the base
 * version.
 */
using UnityEngine;

namespace AlriVex
{
    public class Saw3D : Prop3D
    {
        public MovableObjectWorld movableObject;
        public override void UpdateTransform()
        {
            base.UpdateTransform();

        }


    }
}
