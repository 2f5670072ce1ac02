/*
 * Groups the conductors under a set of hierarchies into one circuit and recomputes which of them
 * are powered. A scan splits each hierarchy's conductors into power sources and plain conductors.
 * Every hierarchy is scanned at start, and listed level objects are added or removed as their
 * levels finish loading or prepare to unload. PathChanged, called by conductors when their
 * connections or disabled state change, schedules one recompute at the end of the frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AlriVex
{
    public class PowerSystem : MonoBehaviour
    {
        [Header("These heiarchies will be included")]
        public List<GameObject> includeInSystem;

        public List<Conductor> conductors;
        public List<Conductor> powerSupplies; 

        bool pathChanged;

        void Start()
        {
            if (includeInSystem == null)
            {
                includeInSystem = new List<GameObject>();
            }
            InitialScan();
        }

        void OnEnable()
        {
            // These are static level events, subscribed only while the system is enabled.
            LevelImproved.OnLevelLoadFinished += LevelImproved_OnLevelLoadFinished;
            LevelImproved.OnLevelUnloadPrepare += LevelImproved_OnLevelUnloadPrepare;
        }

        void OnDisable()
        {
            LevelImproved.OnLevelLoadFinished -= LevelImproved_OnLevelLoadFinished;
            LevelImproved.OnLevelUnloadPrepare -= LevelImproved_OnLevelUnloadPrepare;
        }

        private void LevelImproved_OnLevelLoadFinished(LevelImproved level)
        {
            // check to see if any of the schematic gameobjects are in this level
            for (int i = 0; i < includeInSystem.Count; i++)
            {
                // Only a level whose own game object is in the include list is scanned.
                if (includeInSystem[i] == level.gameObject)
                {
                    SetupReferences(includeInSystem[i]);
                }
            }
        }

        private void LevelImproved_OnLevelUnloadPrepare(LevelImproved level)
        {
            for (int i = 0; i < includeInSystem.Count; i++)
            {
                if (includeInSystem[i] == level.gameObject)
                {
                    RemoveReferences(includeInSystem[i]);
                }
            }
        }

        public Vector2 GetSnapPoint(Conductor c, float maxDistance)
        {
            for (int i = 0; i < conductors.Count; i++)
            {
                Conductor current = conductors[i];
                if(current.snapPoint != null)
                {
                    if (Vector2.Distance(c.snapPoint.position, current.snapPoint.position) <= maxDistance)
                    {
                        // Returns the first snap point within maxDistance in list order, not the
                        // nearest. Vector2.zero means none was found, and power sources are never
                        // searched.
                        return current.snapPoint.position;
                    }
                }
              
            }

            return Vector2.zero;
        }

        void InitialScan()
        {
            // The system's own hierarchy is always included.
            if (!includeInSystem.Contains(gameObject))
            {
                includeInSystem.Add(gameObject);
            }

            conductors = new List<Conductor>();
            powerSupplies = new List<Conductor>();


            for (int i = 0; i < includeInSystem.Count; i++)
            {
                SetupReferences(includeInSystem[i]);
            }
        }

        void RemoveReferences(GameObject go)
        {
            Conductor[] conductors = go.GetComponentsInChildren<Conductor>(true);

            for (int i = 0; i < conductors.Length; i++)
            {
                var currentCon = conductors[i];
                if(powerSupplies.Contains(currentCon))
                {
                    powerSupplies.Remove(currentCon);
                    // Detached conductors lose their system reference, so their later changes
                    // request no recompute.
                    currentCon.powerSystem = null;
                }
                else if(this.conductors.Contains(currentCon))
                {
                    this.conductors.Remove(currentCon);
                    currentCon.powerSystem = null;
                }
            }
        }

        void SetupReferences(GameObject go)
        {
            // The true argument includes inactive children, so inactive parts of a hierarchy are
            // tracked as well.
            Conductor[] conductors = go.GetComponentsInChildren<Conductor>(true);

            for (int i = 0; i < conductors.Length; i++)
            {
                if (conductors[i].isPowerSource)
                {
                    powerSupplies.Add(conductors[i]);
                }
                else
                {
                    this.conductors.Add(conductors[i]);
                }

                conductors[i].powerSystem = this;
            }
        }

        /// <summary>
        /// Clears whole system then applies everything again
        /// </summary>
        public void PathChanged()
        {
            // Calls that arrive before the recompute runs are merged into one; the flag resets at
            // the end of the coroutine.
            if (!pathChanged)
            {
                StartCoroutine(InternalPathChanged());
                pathChanged = true;
            }
        }

        System.Collections.IEnumerator InternalPathChanged()
        {
            yield return new WaitForEndOfFrame();
            // Clearing must come first because SetPower stops at conductors that already have
            // power, so stale power would block the flood. Sources are never cleared.
            for (int i = 0; i < conductors.Count; i++)
            {
                conductors[i].ClearPower();
            }

            for (int i = 0; i < powerSupplies.Count; i++)
            {
                powerSupplies[i].SetPower(null);
            }

            // Apply runs only on plain conductors, after the flood has settled, so each sees its
            // final state.
            for (int i = 0; i < conductors.Count; i++)
            {
                conductors[i].ApplyPower();
            }

            pathChanged = false;
        }
    }
}
