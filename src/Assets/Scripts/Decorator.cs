/*
 * A prop that displays one of several mesh prefabs, chosen by the saved index. UpdateSprite
 * destroys the previously spawned instance and instantiates mesh[index] under this prop. It then
 * passes the new instance to the parent SignGroup through Use3DProp. Both Init and
 * EntityAfterStart trigger that rebuild.
 */
using UnityEngine;
using System.Collections.Generic;

namespace AlriVex
{
    public class Decorator : Prop
    {
        //------------------------------------------------------------------------
        // Save Fields

        [SaveField(10, "I")] public int index = 0;

        //------------------------------------------------------------------------
        // Editor 

        public GameObject[] mesh;

        /// <summary>
        /// The single live instance, kept so that a rebuild replaces it instead of stacking copies.
        /// </summary>
        private GameObject activeDecorator;

        public Decorator()
        {

        }

        public override bool CanRotate()
        {
            return true;
        }
        
        public override void Init()
        {
            index = 0;
            UpdateSprite();
        }

        public List<string> GetSpriteList()
        {
            List<string> spriteNames = new List<string>();

            for (int i = 0; i < mesh.Length; i++)
            {
                spriteNames.Add(mesh[i].name);
            }
            return spriteNames;
        }
        
        public override void EntityAfterStart()
        {
            base.EntityAfterStart();
            UpdateSprite();
        }

        public void UpdateSprite()
        {
            if (activeDecorator)
            {
                Resource.DestroyObject(activeDecorator);
            }

            // With worldPositionStays false, the instance takes the prefab's transform values as
            // its local transform under this prop. An index outside mesh throws.
            GameObject decorator = Instantiate(mesh[index], this.transform, false);

            // Requires info.parent to name a sign group that levelImproved can return.
            SignGroup myInitialParent = levelImproved.GetSignGroup(info.parent.Value);
            myInitialParent.Use3DProp(decorator.transform);

            activeDecorator = decorator;
        }
    }
}
