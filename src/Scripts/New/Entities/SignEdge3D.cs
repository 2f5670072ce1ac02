/*
 * At entity start, sizes the required BoxCollider to span the saved length along local x. It then
 * copies the collider's size and center into fields, which the editor gizmo draws as a blue wire
 * box.
 */
using UnityEngine;

namespace AlriVex
{
    [RequireComponent(typeof(BoxCollider))]
    public class SignEdge3D : Prop3D
    {
        [SaveField(10, "L")]
        public int length = 1;

        public Vector3 center;
        public Vector3 size;

        public override void EntityStart()
        {
            base.EntityStart();

            BoxCollider bc = GetComponent<BoxCollider>();
            // Each length unit covers 2 world units; length 3 gives size (6, 2, 2) and center (3,
            // 1, 1), so the box starts at the local origin and extends along +x.
            bc.size = new Vector3(length * 2, 2, 2);
            bc.center = new Vector3((length * 2) * .5f, 1, 1);

            size = bc.size;
            center = bc.center;
        }


        private void OnDrawGizmos()
        {
            // The gizmo frame sits at the collider center in world space with the object's
            // rotation and unit scale, so the cube is drawn at the origin of that frame.
            Matrix4x4 rotationMatrix = Matrix4x4.TRS(transform.TransformPoint(center), transform.rotation, Vector3.one);
            Gizmos.matrix = rotationMatrix;

            Color orgGizmoColor = Gizmos.color;
            Gizmos.color = Color.blue;

            Gizmos.DrawWireCube(Vector3.zero, size);

            // now restore
            Gizmos.color = orgGizmoColor;
            Gizmos.matrix = Matrix4x4.identity;
        }


    }
}
