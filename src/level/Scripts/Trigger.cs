/*
 * A sized trigger area that calls Function on each prop in linkProp when the player is inside. If
 * keyEffect is set, it also requires a held Key. Links are saved as prop GUIDs and rebuilt at
 * EntityStart. values runs parallel to linkProp, holding one int per link, and -1 chooses the
 * one-argument Function. GetPropToLink is an editor coroutine that polls for the next picked prop
 * and adds it along with its InitLinkValues result.
 */
using System.Collections;
using UnityEngine;

namespace AlriVex
{
    public class Trigger : Actionable
    {
        [SaveField(13, "K")] public bool keyEffect;
        [SaveField(9, "G")] public PropertyList<string> linkPropGuids;
        public bool gettingLinkProp;
        [SaveField(15, "V")] public PropertyList<int> values = new PropertyList<int>();
        public bool inTrigger;
        private int displayLinkValues = -1;
        [SaveField(10, "W")] public int width = 1;
        [SaveField(11, "H")] public int height = 1;


        public override void PrepSave()
        {
            base.PrepSave();
            // The GUID list is rebuilt from scratch so that it matches linkProp's current order
            // exactly.
            linkPropGuids = new PropertyList<string>(linkProp.Count);
            for (int i = 0; i < linkProp.Count; i++)
            {
                linkPropGuids.Add(linkProp[i].info.guid);
            }
        }


        public override void EntityStart()
        {
            base.EntityStart();
            if (linkPropGuids != null)
            {
                for (int i = 0; i < linkPropGuids.Count; i++)
                {
                    // Links are restored in saved order, keeping index i aligned with values[i].
                    LinkProps(this, (Actionable)levelImproved.GetProp(linkPropGuids[i]));
                }
            }

            // width and height set the trigger's x and y scale directly, and z is kept.
            transform.localScale = new Vector3(width, height, transform.localScale.z);
        }


        public override void Init()
        {
            base.Init();
            keyEffect = false;
            inTrigger = false;
        }


        public override void Activate(bool activate)
        {
            isActivated = activate;
        }


        public override void HidePuzzleGraphics(bool hide)
        {
        }


        public IEnumerator GetPropToLink()
        {
            Prop prop = null;

            while (true)
            {
                // Waits one frame before each poll, so at least one frame passes before the first
                // pick.
                yield return null;
                prop = Editor2000.GetNextProp();

                if (prop)
                {
                    LinkProps(this, (Actionable)prop);
                    // Each new link gets its value at the same index, keeping values parallel to
                    // linkProp.
                    values.Add(prop.InitLinkValues());
                    gettingLinkProp = false;
                }

                // The loop ends after a successful link, or as soon as gettingLinkProp is cleared
                // elsewhere.
                if (!gettingLinkProp) break;
            }
        }


        public override void UpdateSim()
        {
            // Fires only while the prop is activated and the player is inside. Function clears
            // inTrigger, so a successful run fires once per entry.
            if (!isActivated || !inTrigger)
                return;

            Function(this);
        }


        public override void Function(Prop callerPropID)
        {
            if (keyEffect && Hands.GetHeldPropType() == typeof(Key))
            {
                // If the first linked prop is an open Door, nothing happens and inTrigger stays
                // set, so the next simulation step tries again.
                if (linkProp[0] is Door)
                {
                    Door door = (Door)linkProp[0];
                    if (door.IsDoorOpen())
                        return;
                }

                Prop key = Hands.GetHeldProp();
                // The held key is told first, with this trigger as the caller.
                key.Function(this);

                for (int i = 0; i < linkProp.Count; i++)
                {
                    // -1 means the link carries no value, so the one-argument Function is called.
                    if (values[i] == -1)
                    {
                        linkProp[i].Function(this);
                    }
                    else
                    {
                        linkProp[i].Function(this, values[i]);
                    }
                }
                
                inTrigger = false;
            }
            else if (!keyEffect)
            {
                for (int i = 0; i < linkProp.Count; i++)
                {
                    if (values[i] == -1)
                    {
                        linkProp[i].Function(this);
                    }
                    else
                    {
                        linkProp[i].Function(this, values[i]);
                    }
                }

                inTrigger = false;
            }
        }


        private void OnTriggerEnter2D(Collider2D other)
        {
            if (isActivated && other.tag == "Player")
            {
                inTrigger = true;
            }
        }


        private void OnTriggerExit2D(Collider2D other)
        {
            // Clearing does not depend on activation, so leaving always ends the pending trigger.
            if (other.tag == "Player")
            {
                inTrigger = false;
            }
        }


        protected override void HardResetProp()
        {
            inTrigger = false;
            base.HardResetProp();
        }


        public override void OnDestroyProp()
        {
            inTrigger = false;
            base.OnDestroyProp();
        }
    }
}
