/*
 * A switch that sits between its powerIn conductor and a load, and registers contact with powerIn
 * through Touch once at Start. While a collider tagged "FPC" is inside its trigger, pressing E
 * flips switchOn and tells powerSystem that the path changed. ApplyPower passes power on to the
 * load and the powerOn callback only when the switch both has power and is on. In every other case
 * it switches them off.
 */
using UnityEngine;

namespace AlriVex
{
    [RequireComponent(typeof(BoxCollider))]
    public class ConductorSwitch : Conductor
    {
        [Header("Switch")]
        public Conductor powerIn;
        public bool switchOn;
        bool inReach;

        void Start()
        {
            if (powerIn)
            {
                powerIn.Touch(this);
            }
            else
            {
                Debug.LogWarning("No powerIn conductor assigned in the inspector for: " + name);
            }
        }

        void Update()
        {
            // inReach is set only by the trigger enter and exit handlers below, so the key press
            // is ignored outside the trigger.
            if (inReach && Input.GetKeyDown(KeyCode.E))
            {
                switchOn = !switchOn;
                powerSystem.PathChanged();

                UpdateSwitchState();
            }
        }

        public override void DisplayPower(bool value)
        {
            //no material need changingS
        }

        public override void ApplyPower()
        {
            // A disabled switch leaves its load and callbacks in whatever state they were last
            // given.
            if (isDisabled)
                return;

            if (hasPower && switchOn)
            {
                DisplayPower(true);

                if (load)
                    load.PowerLoad();

                if (powerOn != null)
                    powerOn();
            }
            else if (!hasPower || !switchOn)
            {
                DisplayPower(false);

                if (load)
                    load.PowerOffLoad();

                if (powerOff != null)
                    powerOff();
            }
        }

        public void UpdateSwitchState()
        {

        }

        void OnTriggerEnter(Collider other)
        {
            if (other.tag == "FPC")
            {
                inReach = true;
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (other.tag == "FPC")
            {
                inReach = false;
            }
        }
    }
}
