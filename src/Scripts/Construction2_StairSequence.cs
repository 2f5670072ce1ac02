/*
 * One-shot world sequence that fires the animator's "stairOpen" trigger the first time it receives
 * 1 as its first value.
 */
using UnityEngine;

namespace AlriVex
{
    public class Construction2_StairSequence : WorldSequence
    {

        public bool hasRan;

        public Animator animator;

        public override void Function(int id, params int[] values)
        {
            if (!hasRan)
            {
                // The id is ignored. An empty values array throws here, and any first value other
                // than 1 leaves hasRan false.
                if (values[0] == 1)
                {
                    animator.SetTrigger("stairOpen");
                    hasRan = true;
                }
            }
        }
    }
}
