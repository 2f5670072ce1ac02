/*
 * Holds a level's completed flag for the save system. EntityStart copies the flag into
 * completedFromSave and marks the entity initialized, and after that SetCompleted can trigger an
 * autosave. Name is the level's filename, or "NONE" when there is no level.
 */
using UnityEngine;

namespace AlriVex
{
    public class LevelSavable : IEntitySimple  {
        public LevelImproved level;

        [ReadOnly, SerializeField] bool completed;
        [ReadOnly] public bool completedFromSave;
        [ReadOnly] public bool isInitialized;

        public override bool Completed { get { return completed; } }
        public override void SetCompleted(bool value, bool autosave)
        {
            bool prevValue = completed;

            completed = value;

            // Saves only after EntityStart, only when the caller asks for it, only when the value
            // really changed and only if a ContentManager exists. Changes made before
            // initialization are kept without saving.
            if (isInitialized && autosave && prevValue != completed && ContentManager.instance) {
                ContentManager.instance.AutoSave();
            }
        }

        public override GameObject ThisObject { get { return gameObject; } }

        public override bool CompletedFromSave { get { return completedFromSave; } }
        public override string Name {
            get {
                return (level != null) ? level.filename : "NONE";
            }
        }

        public override void EntityStart()
        {
            completedFromSave = completed;
            isInitialized = true;
        }

        public override void EntityAfterStart()
        {
        }
    }
}
