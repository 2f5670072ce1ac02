/*
 * Tracks which SignGroups lie entirely inside a rectangle, within a small tolerance.
 * EntityAfterStart caches that rectangle in the parent sign group's space and hides the sizing
 * mesh. From then on, UpdateZone adds groups that fit and removes groups that no longer fit,
 * returning true only on a removal. Contains matches entries by guid, while UpdateZone relies on
 * the list's own Contains and Remove.
 */
using UnityEngine;
using System.Collections.Generic;

namespace AlriVex
{
    public class NonResetZone : BoundsBase
    {
        /// <summary>
        /// Tolerance passed to BoxBWithinBoxA for both containment checks.
        /// </summary>
        private static float deadzone = 0.025f;
        
        public Rect zoneBounds_Quad;
        private List<SignGroup> inZone = new List<SignGroup>();

        public NonResetZone()
        {

        }

        public Rect GetZoneBounds()
        {
            SignGroup signGroup = levelImproved.GetSignGroup(info.parent.Value);
            Vector3 center = signGroup.GetPosition(transform.position);
            // The converted position becomes the min corner, and the size is width and height
            // scaled by 0.05. For example, width 20 and height 10 give a 1 by 0.5 rectangle.
            return new Rect { min = center, xMax = center.x + width * 0.05f, yMax = center.y + height * 0.05f };
        }

        public override void EntityAfterStart()
        {
            base.EntityAfterStart();

            zoneBounds_Quad = GetZoneBounds();
            spriteMesh.SetActive(false);
        }

        public bool Empty { get { return inZone.Count == 0 ? true : false; } }

        public bool Contains(SignGroup sg)
        {
            for (int i = 0; i < inZone.Count; i++)
            {
                if (inZone[i].info.guid == sg.info.guid)
                {
                    return true;
                }
            }

            return false;
        }

        public string[] GetSGsGUIDsInZone()
        {
            string[] guids = new string[inZone.Count];
            for (int i = 0; i < inZone.Count; i++)
            {
                guids[i] = inZone[i].info.guid;
            }
            return guids;
        }

        public bool IsInZone(SignGroup signGroup)
        {
            // Runs the same test as UpdateZone without changing the tracked list.
            return Utilities.BoxBWithinBoxA(zoneBounds_Quad, signGroup.GetBoundingBox_Quad(), NonResetZone.deadzone);
        }

        public bool UpdateZone(SignGroup signGroup)
        {
            bool becameActive = false;

            // See if this SignGroup should be considered in the zone.
            if (Utilities.BoxBWithinBoxA(zoneBounds_Quad, signGroup.GetBoundingBox_Quad(), NonResetZone.deadzone))
            {
                if (inZone.Contains(signGroup) == false)
                {
                    inZone.Add(signGroup);
                }
            }
            else
            {
                if (inZone.Contains(signGroup) == true)
                {
                    // This sign group was not within this dimension, but it was previously within it.
                    inZone.Remove(signGroup);
                    // Set only when a tracked group leaves. Entering or staying inside returns
                    // false.
                    becameActive = true;
                }
            }

            // Return if this SignGroup left this zone
            return becameActive;
        }

        public override void OnDestroyProp()
        {
            base.OnDestroyProp();

            // Forgets every tracked group.
            inZone = new List<SignGroup>();
        }
    }
}
