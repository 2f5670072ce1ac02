/*
 * A BoundsBase whose Activate only records the flag and does not call the inherited Activate.
 */
using UnityEngine;

namespace AlriVex
{
    public class SignGroupBounds : BoundsBase
    {
        public SignGroupBounds()
        {

        }

        public override void Activate(bool activate)
        {
            isActivated = activate;
        }
    }
}
