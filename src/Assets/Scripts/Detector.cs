/*
 * Runs the world events whose detection mode matches a moment in this object's life. That moment
 * is Start, a collider with the configured tag entering or leaving the trigger, or an outside call
 * to TriggerEvents while such a collider is inside. Enter and exit also forward to an optional
 * world sequence. When runOnce is set, each of the four phases is limited to one run by its own
 * flag.
 */
using UnityEngine;

namespace AlriVex
{
    public class Detector : MonoBehaviour
    {
        public delegate void FiredEventHandler(string eventName);

        /// <summary>
        /// Each flag is set after its phase has run and is only checked when runOnce is set.
        /// </summary>
        private bool _ranEnter = false;
        private bool _ranExit = false;
        private bool _ranEvent = false;
        private bool _ranStart = false;

        public string tagToDetect;
        public LayerMask mask;

        public bool runOnce = false;

        public WorldEvent[] worldEvents;
        public WorldSequence worldSequence;

        /// <summary>
        /// This is true between a tagged enter and the matching exit, and TriggerEvents does
        /// nothing outside that window.
        /// </summary>
        private bool _inTrigger;

        /// <summary>
        /// The event is static, so every Detector instance shares one subscriber list.
        /// </summary>
        private static event FiredEventHandler eventFired;

        public static void AddEventFiredCallback(FiredEventHandler callback)
        {
            eventFired += callback;
        }

        public static void RemoveEventFiredCallback(FiredEventHandler callback)
        {
            eventFired -= callback;
        }

        void Start()
        {
            if ( this.runOnce && this._ranStart )
                return;

            for (int a = 0; a < worldEvents.Length; ++a)
            {
                if (worldEvents[a].detectionMode == DetectionMode.start)
                {
                    worldEvents[a].Function();
                }
            }

            this._ranStart = true;
        }

        /// <summary>
        /// A call made while no tagged collider is inside returns before _ranEvent is set, so with
        /// runOnce a later call made from inside still runs.
        /// </summary>
        public void TriggerEvents()
        {
            if (this.runOnce && this._ranEvent)
                return;

            if (!this._inTrigger)
                return;

            for (int a = 0; a < worldEvents.Length; ++a)
            {
                if (worldEvents[a].detectionMode == DetectionMode.evnt)
                {
                    worldEvents[a].Function();
                }
            }

            if (this.worldSequence)
            {
                this.worldSequence.Function(-1 );
            }

            this._ranEvent = true;
        }

        void OnTriggerEnter(Collider other)
        {
            if (other.tag == tagToDetect)
            {
                // This is set before the runOnce check, so TriggerEvents still works while the
                // tagged collider is inside even after the enter events are skipped.
                _inTrigger = true;

                if (this.runOnce && this._ranEnter)
                    return; 

                for (int a = 0; a < worldEvents.Length; ++a)
                {
                    if (worldEvents[a].detectionMode == DetectionMode.enter)
                    {
                        worldEvents[a].Function();
                    }
                }

                if (this.worldSequence)
                {
                    // The second argument is 1 on enter, while OnTriggerExit passes 0.
                    this.worldSequence.Function(-1, 1);
                }

                this._ranEnter = true;
            }
               
        }

        void OnTriggerExit(Collider other)
        {
            if (other.tag == tagToDetect)
            {
                this._inTrigger = false;

                if (this.runOnce && this._ranExit)
                    return;

                for (int a = 0; a < worldEvents.Length; ++a)
                {
                    if (worldEvents[a].detectionMode == DetectionMode.exit)
                    {
                        worldEvents[a].Function();
                    }
                }

                if (this.worldSequence)
                {
                    this.worldSequence.Function(-1, 0);
                }

                this._ranExit = true;
            }  
        }

        /// <summary>
        /// This ignores both detectionMode and runOnce, and an index outside worldEvents throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void FireWorldEvent(int eventIndex)
        {
            this.worldEvents[eventIndex].Function();
        }
    }
}
