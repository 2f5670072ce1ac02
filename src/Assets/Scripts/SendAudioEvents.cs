/*
 * Mirrors a SequenceObject's playback to the audio content manager as a named event. When the
 * sequence starts, it sends the event as on. When the sequence stops, it sends it as off unless
 * isOneShot is set. With shouldTriggerAt, it also sends the event once sequence time reaches
 * triggerTime, gated by the sequence's play count and by audio being available for the current
 * content code. An empty name falls back to the GameObject name.
 */
using UnityEngine;

namespace AlriVex
{
    public class SendAudioEvents : MonoBehaviour
    {
        public SequenceObject sequenceObject;
        [Tooltip("Leave blank to use gameobject name")]
        public string eventName;
        public bool isOneShot = false;
        [ReadOnly]
        public bool wasPlaying = false;
        [ReadOnly]
        public bool isSetup = false;
        public bool shouldTriggerAt = false;
        private int triggeredCount;
        public bool sendPosition;
        public string EventName
        {
            get
            {
                if (string.IsNullOrEmpty(eventName))
                    return name;
                else
                    return eventName;            
            }
        }
        [Tooltip("The time at which the audio event will be triggered")]
        public float triggerTime = -1f;

        public void Start()
        {
            // Filling the field here lets Update pass eventName directly and keeps it equal to
            // what EventName returns.
            if (string.IsNullOrEmpty(eventName))
            {
                eventName = this.name;
            }
        }

        void Update ()
        {
            if (sequenceObject)
            {
                // Fires each frame while triggeredCount is at most PlayCount, and each firing
                // raises triggeredCount by one. For example, with PlayCount 0 the first firing
                // moves the count from 0 to 1, and then 0 > 0 fails.
                if (shouldTriggerAt && sequenceObject.time >= triggerTime && sequenceObject.PlayCount > triggeredCount-1)
                {
                    if (ContentManager_Audio.AudioAvailable(ContentManager.CurrentCode))
                    {
                        ContentManager_Audio.SetEvent(eventName, true);
                        triggeredCount++;
                    }
                }

                // wasPlaying holds last frame's state, so each on or off event is sent only on a
                // change, not every frame.
                bool isNowPlaying = sequenceObject.isPlaying;
                if (isNowPlaying && !wasPlaying)
                {
                    ContentManager_Audio.SetEvent(eventName, true);
                    wasPlaying = isNowPlaying;
                }
                else if (!isNowPlaying && wasPlaying)
                {
                    if (!isOneShot)
                    {
                        ContentManager_Audio.SetEvent(eventName, false);
                    }
                    wasPlaying = isNowPlaying;
                }            
            }
        }
    }
}
