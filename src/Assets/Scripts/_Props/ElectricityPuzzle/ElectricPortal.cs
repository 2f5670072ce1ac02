/*
 * An outlet prop that exposes its Conductor to plugs through IConductorPlug. The sprite shows
 * whether something is plugged in, and IsInUse reads that state back from the sprite. After start
 * the conductor's transform is handed to the parent sign group as a 3D prop, and the mesh is
 * chosen from the saved isStaticMesh flag. The player's trigger enter and exit register and
 * unregister the outlet with Hands. Destroying it unplugs it, clears the conductor and returns
 * that object to the sign group.
 */
using UnityEngine;

namespace AlriVex
{
    public class ElectricPortal : Actionable, IConductorPlug
    {
        [SaveField(10, "SM")]
        public bool isStaticMesh;

        public Conductor conductor;

        public SpriteRenderer spriteRenderer;
        public Sprite outlet;
        public Sprite outletUsed;

        public MeshFilter meshFilter;
        public Mesh conductorMesh;
        public Mesh conductorMesh_Static;


        public override bool CanRotate()
        {
            return true;
        }

        public Conductor Conductor
        {
            get { return conductor; }
        }

        public bool IsInUse
        {
            get
            {
                // No separate flag is kept, so anything that sets spriteRenderer.sprite to
                // outletUsed also makes the outlet count as in use.
                return spriteRenderer.sprite == outletUsed;
            }
        }

        public override void EntityAfterStart()
        {
            base.EntityAfterStart();
            // Passes the outlet's local rotation along, so the 3D conductor takes the same
            // orientation as the rotatable prop.
            SignGroup sign = levelImproved.GetSignGroup(info.parent.Value);
            sign.Use3DProp(conductor.transform, transform.localRotation);

            UpdateMesh();
        }

        public void OnTriggerEnter2D(Collider2D collision)
        {
            if(collision.tag == "Player")
            {
                Hands.NowInReach(this);
            }
        }

        public void OnTriggerExit2D(Collider2D collision)
        {
            if (collision.tag == "Player")
            {
                Hands.NotInReach(this);
            }
        }

        public void PluggedIn(bool value)
        {
            if(value)
            {
                spriteRenderer.sprite = outletUsed;

            }
            else
            {
                spriteRenderer.sprite = outlet;
            }
        }

        public void UpdateMesh()
        {
            // Must run again after isStaticMesh changes, because the mesh is only chosen here and
            // at start.
            meshFilter.mesh = isStaticMesh ? conductorMesh_Static : conductorMesh;
        }

        protected override void HardResetProp()
        {
            // Only reverts the sprite to the empty outlet; the conductor and the sign group
            // placement are left alone.
            PluggedIn(false);
        }

        public override void OnDestroyProp()
        {
            base.OnDestroyProp();
            PluggedIn(false);
            conductor.Clear();
            SignGroup sign = levelImproved.GetSignGroup(info.parent.Value);
            // The conductor is cleared before it is taken back, so it leaves the sign group with
            // no connections.
            sign.TakeBack3DProp(conductor.gameObject, transform);
        }
    }
}
