/*
 * Tracks one completed flag for a scene object, which becomes completed when the main camera
 * enters its trigger. It autosaves through ContentManager only when the flag really changes after
 * initialization. EntityStart copies the loaded value into completedFromSave and marks the object
 * initialized, so changes made before it runs never autosave.
 */
using UnityEngine;

namespace AlriVex
{
    public class GenericSavable : IEntitySimple
    {
        [ReadOnly]
        [SerializeField]
        private bool completed;

        public override bool Completed => completed;

        public override void SetCompleted(bool value, bool autosave)
        {
            bool startedAs = completed;
            completed = value;

            // Saves only on a real transition, for example false to true; setting true twice saves
            // once.
            if (isInitialized && autosave && startedAs != completed && ContentManager.instance)
                ContentManager.instance.AutoSave();
        }

        public override string Name => name;

        [ReadOnly]
        public bool completedFromSave;

        [ReadOnly]
        public bool isInitialized;

        public override GameObject ThisObject => gameObject;

        public override bool CompletedFromSave => completedFromSave;

        public override void EntityStart()
        {
            //Start and collect

            completedFromSave = completed;
            isInitialized = true;

            Debug.Log("Generic save");
        }

        public override void EntityAfterStart()
        {
        }

        public void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("MainCamera"))
                SetCompleted(true, true);
        }
    }
}
