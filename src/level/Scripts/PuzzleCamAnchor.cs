/*
 * Marks a camera anchor point stored as an offset from its parent sign group. It overrides
 * placement so it is never reparented, and makes Activate, Init and default-position resets do
 * nothing.
 */
using UnityEngine;


namespace AlriVex
{
    public class PuzzleCamAnchor : Prop
    {
        public override void Activate(bool activate)
        { }


        public override void Init()
        {}


        /// <summary>
        /// Base EntityStart is not called, so the anchor is positioned from the group but keeps its
        /// current parent.
        /// </summary>
        public override void EntityStart()
        {
            SignGroup signGroup = levelImproved.GetSignGroup(info.parent.Value);
            gameObject.transform.SetPositionAndRotation(positionDefault.Value + signGroup.transform.position,
                Quaternion.Euler(rotationDefault.Value));
        }


        public void SetPosition(Vector3 pos)
        {
            transform.position = pos;
            // Stores the inverse of EntityStart's placement, so that EntityStart reproduces pos. A
            // group at (5,0,0) and pos (7,2,0) store (2,2,0).
            positionDefault.Value = pos - levelImproved.GetSignGroup(info.parent.Value).transform.position;
        }


        public Vector3 GetPosition()
        {
            return positionDefault.Value;
        }


        public override void OnDestroyProp()
        {
            base.OnDestroyProp();
        }


        /// <summary>
        /// Left empty, so resets keep the anchor where it was last set.
        /// </summary>
        public override void ResetToDefaultPosition()
        {
   
        }
    }
}
