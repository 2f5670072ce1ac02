/*
 * A rotatable edge sign that stretches its mesh and box collider along local x to its saved
 * length. Both start at the pivot and extend in the positive direction.
 */
using UnityEngine;

namespace AlriVex
{
    public class SignEdge : Sign
    {
        public GameObject mesh;
        public BoxCollider2D boxCollider;
        public float bleed;
        [SaveField(10, "L")] public int length = 1;


        public override bool CanRotate()
        {
            return true;
        }


        public override void EntityStart()
        {
            base.EntityStart();
            UpdateLength();
        }


        public void UpdateLength()
        {
            Vector3 sizeMesh = mesh.transform.localScale;
            Vector3 posMesh = mesh.transform.localPosition;

            // The mesh is bled past the length but centred on length/2. With length 3 and bleed
            // 0.1, it gets a scale x of 3.1 at x 1.5.
            mesh.transform.localScale = new Vector3(length + bleed, sizeMesh.y, sizeMesh.z);
            mesh.transform.localPosition = new Vector3(length * 0.5f, posMesh.y, posMesh.z);

            Vector3 sizeCol = boxCollider.size;
            Vector3 posCol = boxCollider.offset;

            // The collider takes the exact length with no bleed. Length 3 gives size 3 and offset
            // 1.5.
            boxCollider.size = new Vector2(length, sizeCol.y);
            boxCollider.offset = new Vector2(length * 0.5f, posCol.y);
        }
    }
}
