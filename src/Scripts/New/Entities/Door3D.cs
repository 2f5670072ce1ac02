/*
 * Applies the saved isOpen state when the entity starts. The collider is active only while the
 * door is closed, and the opened and closed object groups are switched so that just the group
 * matching the state is active.
 */
using UnityEngine;

namespace AlriVex
{
    public class Door3D : Prop3D
    {

        [SaveField(10, "IO")]
        public Property<bool> isOpen;

        public BoxCollider boxCollider;

        public GameObject[] opened;
        public GameObject[] closed;

        public override void EntityStart()
        {
            base.EntityStart();
            boxCollider.enabled = !isOpen.Value;

            // Each branch sets both arrays, so neither group keeps whatever active state the
            // prefab had.
            if (isOpen.Value)
            {
                for (int i = 0; i < opened.Length; i++)
                {
                    opened[i].SetActive(true);
                }
                for (int i = 0; i < closed.Length; i++)
                {
                    closed[i].SetActive(false);
                }
            }
            else
            {
                for (int i = 0; i < opened.Length; i++)
                {
                    opened[i].SetActive(false);
                }
                for (int i = 0; i < closed.Length; i++)
                {
                    closed[i].SetActive(true);
                }
            }
        }





  
    }
}
