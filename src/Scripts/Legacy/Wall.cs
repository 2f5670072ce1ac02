/*
 * Shows one sprite from a set of wall sprites, picked by the saved index, and stretches it
 * horizontally to the saved length. Init sets the defaults, EntityStart applies them through
 * UpdateWall, and destroying the prop resets the length before hiding every sprite.
 */
using UnityEngine;

namespace AlriVex
{
    public class Wall : Prop
    {

        public SpriteRenderer[] wallsList;

        [SaveField(10, "I")]
        public int index;

        [SaveField(11, "L")]
        public int length;



        public override void Init()
        {

            index = 0;
            length = 1;
        }

        public override bool CanRotate()
        {
            return true;
        }
        /// <summary>
        /// Hides every sprite, then shows only wallsList[index] with its width set to length and
        /// its height kept; index must lie inside the array. For example, index 2 and length 3 show
        /// the third sprite at width 3.
        /// </summary>
        public void UpdateWall()
        {
            for (int i = 0; i < wallsList.Length; i++)
            {
                wallsList[i].gameObject.SetActive(false);
            }

            wallsList[index].gameObject.SetActive(true);
            wallsList[index].size = new Vector2(length, wallsList[index].size.y);

        }

        public override void EntityStart()
        {
            base.EntityStart();
            UpdateWall();
        }

        public override void OnDestroyProp()
        {
            base.OnDestroyProp();
            // Length goes back to 1 so the sprite width is reset before the loop below hides every
            // sprite, including the one UpdateWall has just shown.
            length = 1;
            UpdateWall();
            for (int i = 0; i < wallsList.Length; i++)
            {
                wallsList[i].gameObject.SetActive(false);
            }
        }

    }
}
