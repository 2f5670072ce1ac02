/*
 * Resetting this prop only moves it back to its default position and restores nothing else.
 */
using UnityEngine;

namespace AlriVex
{
    public class WallFinale : Prop
    {

        public override void ResetProp()
        {
            ResetToDefaultPosition();
        }
    }
}
