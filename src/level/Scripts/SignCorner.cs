/*
 * A rotatable corner sign whose saved squareCorner flag picks the squared or rounded sprite. The
 * sprite is set on Init and again at EntityStart once the saved flag is loaded.
 */
using UnityEngine;

namespace AlriVex
{
    public class SignCorner : Sign
    {
        [SaveField(10, "C")] public bool squareCorner;

        public Sprite rounded;
        public Sprite squared;


        public override bool CanRotate()
        {
            return true;
        }


        public override void Init()
        {
            squareCorner = false;
            UpdateSprite();
        }


        public override void EntityStart()
        {
            base.EntityStart();
            UpdateSprite();
        }


        public void UpdateSprite()
        {
            spriteRenderer.sprite = squareCorner ? squared : rounded;
        }


        public override void OnDestroyProp()
        {
            // Only the flag is cleared. The sprite keeps its current image until UpdateSprite runs
            // again.
            squareCorner = false;
        }
    }
}
