/*
 * Drives a hub area's feedback from the progress of its linked levels and power conductors. After
 * start, the GUIDs of unfinished levels go into the hub level's ignore list. Entering the trigger,
 * or any conductor powering on, calls ActiveLevelSet, which shows or hides sticky notes and
 * activates one progression object. levels, collectedGUIDs and stickyNotes_CollectedGUIDs are used
 * as parallel lists indexed together, and so are powered and stickyNotes_Powered.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlriVex
{
    public class Hub : IEntitySimple
    {
        [Header("Add trigger to activate stickynotes")]
        public LevelImproved level;

        [ReadOnly]
        [SerializeField]
        private bool completed;

        public override bool Completed => completed;

        public override void SetCompleted(bool value, bool autosave)
        {
            bool startedAs = completed;
            completed = value;

            // Same transition-only autosave rule: nothing is saved until EntityStart has set
            // isInitialized.
            if (isInitialized && autosave && startedAs != completed && ContentManager.instance)
                ContentManager.instance.AutoSave();
        }

        public override string Name => level != null ? level.filename : "NONE";

        [ReadOnly]
        public bool completedFromSave;

        [ReadOnly]
        public bool isInitialized;

        public List<IEntitySimple> levels;
        public List<string> collectedGUIDs;
        [Header("Sticky notes are optional")]
        public List<GameObject> stickyNotes_CollectedGUIDs;
        public List<Conductor> powered;
        public List<GameObject> stickyNotes_Powered;

        public List<GameObject> progressionObjects;

        [Header("Gameboy")]
        public LevelImproved gameboyLevel;

        public override GameObject ThisObject => gameObject;

        public override bool CompletedFromSave => completedFromSave;

        public override void EntityStart()
        {
            //Start and collect

            completedFromSave = completed;
            isInitialized = true;
        }

        public override void EntityAfterStart()
        {
            Debug.Log("Hub after start");

            // Pairs levels[i] with collectedGUIDs[i], so collectedGUIDs needs at least as many
            // entries as levels; with two of three levels done, one GUID is added.
            for (int i = 0; i < levels.Count; i++)
                if (!levels[i].Completed)
                    level.ignoredGUIDS.Add(collectedGUIDs[i]);
        }

        void OnEnable()
        {
            // Assigns ActiveLevelSet as each conductor's powerOn callback, replacing any earlier
            // one, so powering a conductor refreshes the notes.
            for (int i = 0; i < powered.Count; i++)
                powered[i].powerOn = ActiveLevelSet;
        }

        public void OnTriggerEnter(Collider other)
        {
            if (other.tag == "MainCamera")
                ActiveLevelSet();
        }

        public void ActiveLevelSet()
        {
            // The held and latched props are read once before the loop, so a note stays shown
            // while its prop is in the player's hands rather than placed in a level.
            Prop playerHeldProp = Hands.GetHeldProp();
            Prop latchedProp = Hands.GetLatchedProp();

            //Unlock collected notes
            //Needs hands check for the active hands info. It solved a problem where the rock was blocking the boss gameboy sign until opening the index entity, upon which the notes would start updating
            for (int i = 0; i < stickyNotes_CollectedGUIDs.Count; i++) {
                //If level completed
                // OR hub doesn't have the collected notes
                // OR active level has the notes
                // OR there is a held prop
                // OR there is a latched prop
                if (level.Completed || 
                    level.HasProp(collectedGUIDs[i]) || 
                    (gameboyLevel && gameboyLevel.HasProp(collectedGUIDs[i])) || 
                    (playerHeldProp && playerHeldProp.info.guid == collectedGUIDs[i]) || 
                    (latchedProp && latchedProp.info.guid == collectedGUIDs[i]) || 
                    levels[i].CompletedFromSave) {
                    // The activeSelf check skips SetActive when the object is already in the
                    // wanted state.
                    if (!stickyNotes_CollectedGUIDs[i].activeSelf)
                        stickyNotes_CollectedGUIDs[i].SetActive(true);
                }
                else {
                    if (stickyNotes_CollectedGUIDs[i].activeSelf)
                        stickyNotes_CollectedGUIDs[i].SetActive(false);
                }
            }

            //Set object to update progression of game on LevelImproved
            //I.E the RTX computer
            if (progressionObjects != null && progressionObjects.Count > 0) {
                // Counts completed levels plus powered conductors. For example, two completed
                // levels and one powered conductor select progressionObjects[3], so the list needs
                // one entry for each possible count, starting from zero.
                int progression = 0;

                for (int i = 0; i < levels.Count; i++)
                    if (levels[i].Completed)
                        progression++;

                for (int i = 0; i < powered.Count; i++)
                    if (powered[i].hasPower)
                        progression++;

                GameObject activeGameObject = progressionObjects[progression];

                //Only change gameobjects when needed
                if (!activeGameObject.activeSelf) {
                    for (int i = 0; i < progressionObjects.Count; i++)
                        progressionObjects[i].SetActive(false);

                    activeGameObject.SetActive(true);
                }
            }

            //Unlock power powered notes
            for (int i = 0; i < powered.Count; i++) {
                if (powered[i].hasPower) {
                    if (!stickyNotes_Powered[i].activeSelf)
                        stickyNotes_Powered[i].SetActive(true);
                }
                else {
                    if (stickyNotes_Powered[i].activeSelf)
                        stickyNotes_Powered[i].SetActive(false);
                }
            }
        }
    }
}
