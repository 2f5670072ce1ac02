/*
 * A rectangular filler sign whose mesh is sized to its saved width and height plus a bleed and
 * anchored at the pivot's bottom-left corner. The size is applied at EntityStart after the base
 * placement.
 */
using UnityEngine;

namespace AlriVex
{
    public class SignFiller : Sign
    {
        public GameObject mesh;
        public float bleed;
        [SaveField(10, "W")] public int width = 1;
        [SaveField(11, "H")] public int height = 1;


        public override void EntityStart()
        {
            base.EntityStart();
            UpdateSize();
        }


        public void UpdateSize()
        {
            Vector3 sizeMesh = mesh.transform.localScale;

            // With width 2, height 3 and bleed 0.1, the scale is (2.1, 3.1) and the position is
            // (1, 1.5). The bleed is not included in the centring.
            mesh.transform.localScale = new Vector3(width + bleed, height + bleed, sizeMesh.z);
            mesh.transform.localPosition = new Vector3(width * 0.5f, height * 0.5f, mesh.transform.localPosition.z);
        }


        public override void OnDestroyProp()
        {
            base.OnDestroyProp();
        }
    }
}
