/*
 * Wraps the required StudioEventEmitter with Play and Stop calls. When singleUse is true, these
 * calls drive the emitter directly. When it is false, they count references per level name in
 * Dependant entries: Play adds a reference for LevelImproved's current level and starts the
 * emitter, and Stop removes one and stops the emitter once that level's count is no longer
 * positive. Awake must run first, since it fetches the emitter and creates the list for the
 * counted mode.
 */
using FMODUnity;
using System.Collections.Generic;
using UnityEngine;

namespace AlriVex
{
    [RequireComponent(typeof(StudioEventEmitter))]
    public class ReceiveAudioEvents : MonoBehaviour
    {
        [ReadOnly]
        public string eventName;
        public bool singleUse = true;
        [ReadOnly]
        public int dependant;
        public List<Dependant> dependants;
        public bool is3D;
        private StudioEventEmitter audioEvent;
        public bool muted = false;

        [System.Serializable]
        public class Dependant
        {
            public bool muted = false;
            
            // something to act as key
            public string name;

            // track this within the scope of the level
            // so that an equal trigger from different levels will not interfere with each other's audio
            private int amount;

            public Dependant(string name, int amount)
            {
                this.name = name;
                this.amount = amount;
            }

            /// <summary>
            /// False when the count is zero or negative, or when this entry's own muted flag is
            /// set, whatever the count.
            /// </summary>
            public bool HasReferences
            {
                get
                {
                    if (amount > 0 && !muted)
                        return true;
                    else
                        return false;
                }
            }

            public void AddReference()
            {
                amount++;
            }
            public void RemoveReference()
            {
                amount--;
            }
        }

        public bool IsAvailable
        {
            get
            {
                return gameObject.activeInHierarchy;
            }
        }

        void Awake()
        {
            audioEvent = GetComponent<StudioEventEmitter>();

            if (!singleUse)
                dependants = new List<Dependant>();
        }

        public bool IsPlaying()
        {
            if (singleUse)
            {
                return audioEvent.IsPlaying();
            }
            else
            {
                // In counted mode the answer comes from the current level's reference count, not
                // from the emitter, so references held under another level name do not count.
                Dependant current = GetDependant(LevelImproved.CurrentLevelName());
                if (current == null || !current.HasReferences)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// While muted, both Play and Stop return early, so reference counts stay unchanged until
        /// unmuted.
        /// </summary>
        public void Mute(bool value)
        {
            muted = value;
        }

        /// <summary>
        /// Linear search by exact name that returns the first match, or null when no entry has that
        /// name.
        /// </summary>
        private Dependant GetDependant(string name)
        {
            for (int i = 0; i < dependants.Count; i++)
            {
                if (dependants[i].name == name)
                {
                    return dependants[i];
                }
            }
            return null;
        }

        public void Play()
        {
            if (muted)
                return;
            // Unity's overloaded bool test, so a destroyed emitter also causes an early return.
            if (!audioEvent)
                return;
            if (is3D)
            {
                audioEvent.AttachGameobject(LevelImproved.current.gameObject);
            }
            Dependant dependant = null;
            if (!singleUse)
            {
                dependant = GetDependant(LevelImproved.CurrentLevelName());
                if (dependant == null)
                {
                    dependant = new Dependant(LevelImproved.CurrentLevelName(), 0);
                    dependants.Add(dependant);
                }
                dependant.AddReference();
            }
            // Single-use plays on every call. In counted mode a new entry reaches 1 after
            // AddReference, so it plays unless that entry is muted; a second Play for the same
            // level raises the count to 2 and calls Play again.
            if (dependant == null || dependant.HasReferences)
            {
                audioEvent.Play();
            }
        }

        public void Stop()
        {
            if (muted)
                return;
            if (!audioEvent)
                return;

            Dependant dependant = null;
            if (!singleUse)
            {
                dependant = GetDependant(LevelImproved.CurrentLevelName());
                if (dependant == null)
                {
                    // This entry is not added to the list, so its count drops to -1, HasReferences
                    // is false and the emitter is stopped; a later Play for that level creates a
                    // fresh entry at 0.
                    dependant = new Dependant(LevelImproved.CurrentLevelName(), 0);
                }
                dependant.RemoveReference();
            }
            // Example: Play, Play, Stop leaves the count at 1 and the sound keeps playing; a
            // second Stop brings it to 0 and stops it.
            if (dependant == null || !dependant.HasReferences)
            {
                audioEvent.Stop();
            }
        }
    }
}
