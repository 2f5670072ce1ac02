/*
 * Keeps a running total for one named FMOD parameter and sends the new total to the assigned
 * emitter each time Increase adds to it. AreaMusic reads paramName and paramValue to restore that
 * parameter when it starts its own event.
 */
using UnityEngine;
using FMODUnity;

namespace AlriVex
{
    public class AudioEventMemory : MonoBehaviour
    {
        public StudioEventEmitter audioEvent;
        public string paramName;
        public float paramValue;

        public void Increase(float value)
        {
            if (audioEvent)
            {
                paramValue += value;
                audioEvent.SetParameter(paramName, paramValue, false);
            }
            else
            {
                Debug.LogWarning("No audio event assigned " + name);
            }
        }
    }
}
