/*
 * Drives one FMOD Studio emitter for an area from a list of parameter names and a parallel list of
 * values. It starts in Start when the first value is above zero, or when the main camera enters
 * the trigger. It stops when the component is disabled. Value changes always go into the stored
 * list but reach the emitter only while it plays.
 */
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

namespace AlriVex
{
    public class AreaAudioManager : MonoBehaviour
    {
        [Header("Emitter starts on trigger enter or when \"AreaProgress\" is above 0")]
        public StudioEventEmitter emitter;
        /// <summary>
        /// Index i here pairs with index i in values; values[0] also acts as the progress that
        /// decides whether Start plays.
        /// </summary>
        public List<string> parameters;
        public List<float> values;

        void Start()
        {
            // values must hold at least one entry, because Start reads values[0] before any other
            // check.
            Debug.Log("Progress: " + values[0]);
            if (emitter && values[0] > 0f)
            {
                Debug.Log("Play");
                emitter.Play();
                // Runs after Play so the freshly started event receives every stored value at
                // once.
                UpdateAllParameters();            
            }
        }

        void OnDisable()
        {
            if (emitter)
            {
                emitter.Stop();
            }
        }

        public void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("MainCamera") && emitter && !emitter.IsPlaying())
            {
                emitter.Play();
            }
        }
        public void SetParameter(string name, float valueChange)
        {
            if (emitter)
            {
                int index = parameters.IndexOf(name);
                values[index] += valueChange;

                if (emitter.IsPlaying())
                {
                    emitter.SetParameter(name, values[index], false);
                }
            }
        }

        void UpdateAllParameters()
        {
            for (int i = 0; i < parameters.Count; i++)
            {
                emitter.SetParameter(parameters[i], values[i], false);
            }
        }
    }
}
