/*
 * Sets its required BoxCollider to a fixed 2-unit cube centered at (-1, 1, 1), which extends from
 * the origin along local -x. It mirrors the size and center into fields for the blue wire gizmo
 * drawn in the editor.
 */
using UnityEngine;

namespace AlriVex
{
    [RequireComponent(typeof(BoxCollider))]
    public class SignInnerCorner3D : Prop3D
    {


        public Vector3 size;
        public Vector3 center;

        public override void EntityStart()
        {
            base.EntityStart();

            BoxCollider bc = GetComponent<BoxCollider>();
            bc.size = new Vector3(2, 2, 2);
            bc.center = new Vector3(-1, 1, 1);

            size = bc.size;
            center = bc.center;
        }


        private void OnDrawGizmos()
        {
            // The cube is drawn in a unit-scale frame at the collider center; the gizmo color and
            // matrix are restored afterwards so later gizmo drawing is not affected.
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
