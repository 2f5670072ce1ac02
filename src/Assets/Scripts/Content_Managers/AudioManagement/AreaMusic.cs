/*
 * Plays an FMOD event while the component is enabled and stops it when disabled. It can also start
 * the event when the main camera enters the trigger. Each start copies the remembered parameter
 * value from an AudioEventMemory.
 */
using UnityEngine;
using FMODUnity;


namespace AlriVex
{
    public class AreaMusic : MonoBehaviour
    {
        [Header("Play/Stops with OnEnable/OnDisable")]
        public StudioEventEmitter audioEvent;
        public AudioEventMemory param;
        public bool startIfProgressAboveZero = false;
        [ReadOnly]
        public bool hasTriggeredPlay = false;

        public void OnEnable()
        {
            // Plays unless startIfProgressAboveZero is set while the remembered value is zero or
            // below.
            if (!startIfProgressAboveZero || (startIfProgressAboveZero && param.paramValue > 0f))
            {
                PlayEvent();
            }
        }

        public void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("MainCamera") && !hasTriggeredPlay)
            {
                PlayEvent();
            }
        }

        void PlayEvent()
        {
            // Set before playing so a later camera entry does not start the event again. OnEnable
            // ignores this flag, and OnDisable does not clear it.
            hasTriggeredPlay = true;
            audioEvent.Play();
            audioEvent.SetParameter(param.paramName, param.paramValue, false);
        }

        public void OnDisable()
        {
            audioEvent.Stop();
        }
    }
}
