/*
 * Runs a momentary button that the player presses to drive linked Actionable props. Its on state
 * lives in isOn, and the change handler ButtonChanged sends each new value to every linked prop
 * and shows it on the status dot. A press goes from UpdateInput through Function, which needs the
 * player inside the trigger, to a Hands interaction. The interaction's callback flips isOn and
 * schedules ButtonRelease to flip it back after pulseDuration. PrepSave saves the links as guids,
 * EntityStart rebuilds them from those guids, and EntityAfterStart draws them as lines.
 */
using UnityEngine;

namespace AlriVex
{
    public class ButtonProp : Actionable
    {
        /// <summary>
        /// Parallel to linkProp, so values[i] belongs to linkProp[i]. An entry of -1 calls
        /// FunctionSet without an index. Any other entry is passed as the index and also picks that
        /// link's connection point for the drawn line.
        /// </summary>
        [SaveField(11, "V")] public PropertyList<int> values = new PropertyList<int>();
        /// <summary>
        /// Only PrepSave fills this list and only EntityStart reads it. Between those calls the
        /// live links are in linkProp.
        /// </summary>
        [SaveField(10, "G")] public PropertyList<string> linkPropGuids;
        /// <summary>
        /// May be missing from older level data. In that case EntityStart creates it as false and
        /// logs a warning.
        /// </summary>
        [SaveField(12, "IO")] public Property<bool> isOn;

        public SpriteRenderer statusDot;
        public float pulseDuration = 1f;

        private bool inTrigger;
        public LineConnection lineConnection;
        /// <summary>
        /// True from a press until ButtonRelease runs. Presses during that time are ignored.
        /// </summary>
        public bool pulsing = false;

        //------------------------------------------------------------------------

        public ButtonProp()
        {

        }

        //------------------------------------------------------------------------

        public override void PrepSave()
        {
            // Call base
            base.PrepSave();

            // Set Props
            linkPropGuids = new PropertyList<string>(linkProp.Count);
            // Guids are written in linkProp order, so relinking in EntityStart restores the same
            // order and values stays paired with its links.
            for (int i = 0; i < linkProp.Count; i++)
            {
                linkPropGuids.Add(linkProp[i].info.guid);
            }
        }

        //------------------------------------------------------------------------

        public override void EntityStart()
        {
            base.EntityStart();
            
            // Re-link props
            if (linkPropGuids != null)
            {
                for (int i = 0; i < linkPropGuids.Count; i++)
                {
                    // Each guid is looked up in the level and linked back to this button. The prop
                    // it finds must be an Actionable for the cast to succeed.
                    LinkProps(this, (Actionable)levelImproved.GetProp(linkPropGuids[i]));
                }
            }

            // Fix values (missing button isOn states)
            if (isOn == null)
            {
                Debug.LogWarning("Level :" + levelImproved.filename + " needs updated");
                isOn = new Property<bool>(false);
            }

            // Set up events
            isOn.OnChanged = ButtonChanged;
            // Called once after the handler is hooked, so the loaded on state can reach the linked
            // props and the status dot before any press.
            isOn.Changed();
        }

        //------------------------------------------------------------------------

        public override void EntityAfterStart()
        {
            base.EntityAfterStart();
            
            // Render out linking lines
            if (linkProp.Count > 0)
            {
                // Holds two anchors per link, each pair being this button's point and then the
                // link's point. With two links the array is [button, link0, button, link1].
                Transform[] anchorPoints = new Transform[linkProp.Count * 2];
                int count = 0;
                for (int i = 0; i < linkProp.Count; i++)
                {
                    anchorPoints[count++] = ConnectionPoint();
                    anchorPoints[count++] = linkProp[i].ConnectionPoint(values[i]);
                }

                // The lines use the default prop color of the sign group named by info.parent.
                Color color = levelImproved.GetSignGroup(info.parent.Value).signGroupData.propColor_Default;
                lineConnection.SetLines(anchorPoints, false, color);
            }
        }

        //------------------------------------------------------------------------

        public override void Activate(bool activate)
        {
            isActivated = activate;
        }

        //------------------------------------------------------------------------

        public override void Init()
        {
            base.Init();
            isOn = new Property<bool>(false);
        }

        //------------------------------------------------------------------------

        protected override void RemoveLinkInternal(Actionable p)
        {
            // The entry in values is removed at the link's position before the base call removes
            // the link, while IndexOf can still find it. This keeps both lists aligned.
            int index = linkProp.IndexOf(p);
            values.RemoveAt(index);
            base.RemoveLinkInternal(p);
        }

        //------------------------------------------------------------------------

        private void OnTriggerEnter2D(Collider2D other)
        {
            // While deactivated, enter and exit events are dropped, so inTrigger keeps whatever
            // value it had.
            if (isActivated == false)
                return;

            if (other.tag == "Player")
            {
                inTrigger = true;
            }
        }

        //------------------------------------------------------------------------

        private void OnTriggerExit2D(Collider2D other)
        {
            if (isActivated == false)
                return;

            if (other.tag == "Player")
            {
                inTrigger = false;
            }
        }

        //------------------------------------------------------------------------

        public override void UpdateInput()
        {
            Function(this);
        }

        //------------------------------------------------------------------------

        public void ButtonChanged(bool value)
        {
            for (int i = 0; i < linkProp.Count; i++)
            {
                if (values[i] == -1)
                {
                    // With values [-1, 2], link 0 gets FunctionSet(this, value) and link 1 gets
                    // FunctionSet(this, value, 2).
                    linkProp[i].FunctionSet(this, value);
                }
                else
                {
                    linkProp[i].FunctionSet(this, value, values[i]);
                }
            }

            statusDot.enabled = value;
        }

        //------------------------------------------------------------------------

        public void ButtonRelease()
        {
            // Second half of the pulse. Linked props receive the opposite value, and the button
            // accepts presses again.
            isOn.Value = !isOn.Value;
            pulsing = false;
        }

        //------------------------------------------------------------------------
        
        public void ButtonPressCallback(bool playsound)
        {
            if (pulsing)
            {
                return;
            }

            isOn.Value = !isOn.Value;
            pulsing = true;
            // Starts the pulse. With pulseDuration 1, isOn goes from false to true now and back to
            // false one second later through ButtonRelease.
            Invoke("ButtonRelease", pulseDuration);
            ContentManager_Audio.SetEvent("Button_Press", true);
        }

        //------------------------------------------------------------------------
        
        public override void Function(Prop callerPropID)
        {
            // A press needs activation, the player in the trigger, Interact pressed this frame and
            // at least one link.
            if (isActivated && inTrigger && InputManager.GetButtonDown("Interact") && linkProp != null && linkProp.Count > 0)
            {
                // The state change happens in ButtonPressCallback, which Hands calls when the
                // interaction runs.
                Hands.RequestInteract(Hands.InteractType.buttonPress, this, 1.0f, ButtonPressCallback, true);
            }
        }

        //------------------------------------------------------------------------

        protected override void HardResetProp()
        {
            base.HardResetProp();

            isOn.ResetValue();
            inTrigger = false;
            pulsing = false;
        }

        //------------------------------------------------------------------------

        public override void OnDestroyProp()
        {
            isOn.ResetValue();
            inTrigger = false;
            pulsing = false;
            // Clears the same state as a hard reset, and also removes the drawn link lines before
            // base teardown.
            lineConnection.Clear();
            base.OnDestroyProp();
        }
    }
}
