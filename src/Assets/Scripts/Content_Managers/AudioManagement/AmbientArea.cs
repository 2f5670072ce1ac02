/*
 * Plays the FMOD emitter while at least one collider tagged MainCameraAudio is inside this
 * trigger; count tracks overlapping entries, so the sound starts on the first entry and stops when
 * the last one leaves.
 */
using UnityEngine;
using UnityEngine.Serialization;
using FMODUnity;


namespace AlriVex
{
    public class AmbientArea : MonoBehaviour
    {
        public StudioEventEmitter audioEvent;

        [ReadOnly]
        public int count = 0;
        
        void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("MainCameraAudio")) 
            {
                if (count == 0)
                {
                    audioEvent.Play();
                }
                count++;
            }
        }
        void OnTriggerExit(Collider other)
        {
            if (other.CompareTag("MainCameraAudio"))
            {
                count--;
                if (count == 0)
                {
                    audioEvent.Stop();
                }
            }
        }

        public void OnDisable()
        {
            audioEvent.Stop();
            // Clearing the counter lets the next entry start the sound again after a disable.
            count = 0;
        }
    }
}
