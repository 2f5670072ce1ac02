/*
 * Connects two saved Portal3D props, identified by GUID, into a bridge. Resolution waits one frame
 * after EntityAfterStart, then looks both endpoints up in Level3D.current and asks A to enable the
 * bridge to B. It passes itself as the link.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AlriVex
{
    public class Link3D : Prop3D
    {
        [SaveField(10, "A")]
        public string pointAGuid;
        [SaveField(11, "B")]
        public string pointBGuid;

        [SaveField(12, "BD")]
        public Vector3 breakDirection;

        [SaveField(13, "U")]
        public Property<bool> used;


        public Portal3D A;
        public Portal3D B;

        public override void EntityAfterStart()
        {
            StartCoroutine(EnableBridge());
        }
        IEnumerator EnableBridge()
        {
            // Yielding null defers the lookup until the next frame, after the current frame's
            // start calls.
            yield return null;

            // The casts assume both GUIDs name Portal3D props; any other prop type throws here.
            A = (Portal3D)(Level3D.current.GetProp(pointAGuid));
            B = (Portal3D)(Level3D.current.GetProp(pointBGuid));

            A.EnableBridge(B, this);
        }




    }
}
