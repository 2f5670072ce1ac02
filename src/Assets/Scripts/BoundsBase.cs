/*
 * Represents a rectangular prop whose box starts at the transform position and extends right by
 * width and up by height. On start it stretches and offsets its child mesh to cover that box.
 */
using UnityEngine;

namespace AlriVex
{
    public class BoundsBase : Prop
    {
        [SaveField(10, "W")] public float width;
        [SaveField(11, "H")] public float height;
        public GameObject spriteMesh;

        public BoundsBase()
        {

        }

        public override void Init()
        {
            width = 1;
            height = 1;
        }

        /// <summary>
        /// The min edges are the transform position itself, so the box grows toward positive x and
        /// y. For example, x = 2 with width 3 gives GetXMax = 5.
        /// </summary>
        public float GetXMin { get { return transform.position.x; } }
        public float GetXMax { get { return transform.position.x + width; } }

        public float GetYMin { get { return transform.position.y; } }
        public float GetYMax { get { return transform.position.y + height; } }

        public Rect GetBound()
        {
            return new Rect(transform.position.x, transform.position.y, width, height);
        }

        public override void EntityStart()
        {
            base.EntityStart();
            UpdateSize();
        }

        /// <summary>
        /// The mesh is scaled to width by height and moved to half that size, so a mesh centred on
        /// its origin spans from the prop position to the prop position plus its size. For example,
        /// width 4 puts it at local x = 2. Its z scale and z position are kept.
        /// </summary>
        public virtual void UpdateSize()
        {
            Vector3 lScale = spriteMesh.transform.localScale;
            spriteMesh.transform.localScale = new Vector3(width, height, lScale.z);
            spriteMesh.transform.localPosition = new Vector3(width * 0.5f, height * 0.5f, spriteMesh.transform.localPosition.z);
        }
    }
}
