/*
 * Saves whether a group of sequence animations is complete. With completeByAnimation set, the flag
 * is worked out from the first sequence object's playback position each time Completed is read.
 */
using UnityEngine;

namespace AlriVex
{
    public class SequenceObjectSavable : IEntitySimple {
        [ReadOnly, SerializeField] bool completed = false;

        [ReadOnly] public bool completedFromSave;
        [ReadOnly] public bool isInitialized;
        [Header("Animation above 0.5 is completed. Below 0.5 is not completed")]
        public bool completeByAnimation;

        [Header("First object is used for completeByAnimation")]
        public SequenceObject[] sequenceObjects;

        public override bool Completed {
            get {
                if (completeByAnimation) {
                    // Recomputed on every read with autosave off, so reading never saves. For
                    // example, duration 2 and time 1.2 give 1.2 > 1.0, so the sequence counts as
                    // completed.
                    SetCompleted(sequenceObjects[0].time > (sequenceObjects[0].duration * 0.5f) ? true : false, false);
                }
                return completed;
            }
        }

        public override void SetCompleted(bool value, bool autosave)
        {
            bool prevValue = completed;

            completed = value;

            // Autosaves only after EntityStart, only on request and only when the value really
            // changed.
            if (isInitialized && autosave && prevValue != completed && ContentManager.instance) {
                ContentManager.instance.AutoSave();
            }
        }

        public override string Name {
            get {
                return gameObject.name;
            }
        }

        public override GameObject ThisObject { get { return gameObject; } }

        public override bool CompletedFromSave { get { return completedFromSave; } }


        public override void EntityStart()
        {
            // If the flag is already set at start, every sequence object jumps past its end by
            // stepping duration + 1.
            if (completed) {
                for (int i = 0; i < sequenceObjects.Length; i++) {
                    sequenceObjects[i].StepSim(sequenceObjects[i].duration + 1);
                }
            }
            completedFromSave = completed;
            isInitialized = true;

            Debug.Log("sequence save");
        }

        public override void EntityAfterStart()
        {
        }
    }
}
