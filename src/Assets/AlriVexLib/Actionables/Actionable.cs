/*
 * A prop that keeps two-way links to other actionables and uses them to choose how it resets.
 * ResetProp runs SoftResetProp when any link is exactly a Lever and HardResetProp otherwise; those
 * hooks and the other virtual methods are empty here for subclasses to fill.
 */
using UnityEngine;
using System.Collections.Generic;

namespace AlriVex
{
    public class Actionable : Prop, FixedSim
    {
        [Header("Actionable")]
        public List<Actionable> linkProp = new List<Actionable>();
        public SpriteRenderer[] resetSprites;
        public DynamicObject myDynamicObject;

        public override void Init()
        {
        }

        public static void LinkProps(Actionable propA, Actionable propB)
        {
            // Unity's bool conversion skips the link when either prop is null or destroyed.
            if (propA && propB)
            {
                propA.linkProp.Add(propB);
                propB.linkProp.Add(propA);
            }
        }

        /// <summary>
        /// Edits only this side; the other prop still lists this one, unlike RemoveLink.
        /// </summary>
        public virtual void ClearLink(Actionable link)
        {
            if (linkProp.Contains(link))
            {
                linkProp.Remove(link);
            }
        }

        public virtual void RemoveLink(Actionable p)
        {
            // Removing from both ends keeps the two lists symmetric. p must not be null, since its
            // own list is edited.
            RemoveLinkInternal(p);
            p.RemoveLinkInternal(this);
        }
        protected virtual void RemoveLinkInternal(Actionable p)
        {
            if (linkProp.Contains(p))
            {
                linkProp.Remove(p);
            }
        }

        public override void OnDestroyProp()
        {
            base.OnDestroyProp();
            // A fresh empty list drops every link from this side only; linked props still list
            // this one.
            linkProp = new List<Actionable>();
        }

        protected virtual void SoftResetProp()
        {
            //do nothing, not every actionable has work to do on soft reset
        }

        protected virtual void HardResetProp()
        {
            //do nothing, not every actionable has work to do on hard reset
        }

        public virtual bool Changed()
        {
            return false;
        }

        public virtual void ResetVisual(bool enable)
        {
            for (int i = 0; i < resetSprites.Length; i++)
            {
                // Highlight colour marks the prop as about to reset, and false restores the
                // foreground colour. resetSprites must be assigned, since its Length is read.
                resetSprites[i].color = enable ? SignGroup.highlight_Color : SignGroup.foreground_Color;
            }
        }

        public override void ResetProp()
        {
            // Checks the runtime type of the first link: if it is exactly Actionable rather than a
            // subclass, no reset runs. An empty list passes this check and ends in HardResetProp.
            if (linkProp.Count > 0 &&linkProp[0].GetType().IsSubclassOf(typeof(Actionable)) == false)
            {
                return;
            }

            for (int i = 0; i < linkProp.Count; i++)
            {
                // An exact type match, so a subclass of Lever does not count. One Lever link is
                // enough for a soft reset.
                if (linkProp[i].GetType() == typeof(Lever))
                {
                    SoftResetProp();
                    return;
                }
            }

            HardResetProp();
        }

        /// <summary>
        /// Triggers for remaining objects to act accordingly to how their parent changed.
        /// </summary>
        public virtual void ImportantChange()
        {
        }

        public virtual void UpdateInput()
        {
            
        }

        public virtual void UpdateSim()
        {

        }
    }
}
