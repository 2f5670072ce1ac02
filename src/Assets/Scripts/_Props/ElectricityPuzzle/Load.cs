/*
 * Carries out what a powered circuit does: power on and power off fan out to a WorldSequence,
 * IEntitySimple entities, GameObjects to show or hide, occlusion portals and SequenceObjects.
 * isPowerOn keeps repeated calls from running the effects twice, and rapid removes that guard for
 * power on only. once limits power-on effects to the first time ever. invertResults swaps every on
 * and off state. Occlusion portals are only ever opened here, and PowerOffLoad leaves them as they
 * are.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlriVex
{
    public class Load : MonoBehaviour
    {
        public bool once;
        [ReadOnly]
        public bool hasPoweredOnce;
        public int value; //mostly for the sequence

        public WorldSequence sequenceLoad;
        public List<SequenceObject> objects;

        [Header("Activates the gameobjects when powered")]
        public bool invertResults;
        public List<GameObject> activatePowerOn;
        public List<GameObject> deactivatePowerOff;

        public List<GameObject> deactivatePowerOn;
        public List<GameObject> activatePowerOff;

        public List<OcclusionPortal> occlusionPortals;

        public List<IEntitySimple> entityPowerOn;
        public List<IEntitySimple> entityPowerOff;

        [ReadOnly]
        public bool isPowerOn;
        public bool rapid; //ignores isPowerOn and evaluates everything anyway

        public void PowerLoad()
        {
            // Without rapid, a second PowerLoad before any PowerOffLoad does nothing.
            if (!isPowerOn || rapid)
            {
                // This passes unless once is set and the load has already powered. For example,
                // with once true the first call runs and sets hasPoweredOnce, and every later call
                // is skipped even after a power off.
                if ((once && !hasPoweredOnce) || !once)
                {
                    if (sequenceLoad)
                    {
                        // The first element is the power state and the second is this load's
                        // value, so with value 3 the sequence receives {1, 3}.
                        sequenceLoad.Function(0, new int[] { 1, value }); //1 for power on
                    }

                    for (int i = 0; i < entityPowerOn.Count; i++)
                    {
                        if (entityPowerOn[i])
                        {
                            // With invertResults set, power on marks the entities not completed
                            // instead of completed.
                            entityPowerOn[i].SetCompleted(invertResults ? false : true, true);
                        }
                    }
                    for (int i = 0; i < activatePowerOn.Count; i++)
                    {
                        if (activatePowerOn[i])
                        {
                            activatePowerOn[i].SetActive(invertResults ? false : true);
                        }
                    }
                    for (int i = 0; i < deactivatePowerOn.Count; i++)
                    {
                        if (deactivatePowerOn[i])
                        {
                            deactivatePowerOn[i].SetActive(invertResults ? true : false);
                        }
                    }
                    for (int i = 0; i < occlusionPortals.Count; i++)
                    {
                        if (!occlusionPortals[i].open)
                        {
                            occlusionPortals[i].open = true;
                        }
                    }


                    SequenceObjects(true);

                    // Set only when the effects actually ran. A skipped once-load therefore stays
                    // off, and PowerOffLoad then skips it as well.
                    isPowerOn = true;
                    hasPoweredOnce = true;
                }
            }
        }

        public void PowerOffLoad()
        {
            if (sequenceLoad && isPowerOn)
            {
                // Only a load that is on sends {0, value}, so a sequence never sees a power off
                // without a power on before it.
                sequenceLoad.Function(0, new int[] { 0, value }); //0 for power off
            }

            // Every power-off effect depends on isPowerOn, which keeps repeated PowerOffLoad calls
            // from hiding or showing objects again.
            if (isPowerOn)
            {
                for (int i = 0; i < entityPowerOff.Count; i++)
                {
                    if (entityPowerOff[i])
                    {
                        entityPowerOff[i].SetCompleted(invertResults ? true : false, true);
                    }
                }
                for (int i = 0; i < deactivatePowerOff.Count; i++)
                {
                    if (deactivatePowerOff[i])
                    {
                        deactivatePowerOff[i].SetActive(invertResults ? true : false);
                    }
                }
                for (int i = 0; i < activatePowerOff.Count; i++)
                {
                    if (activatePowerOff[i])
                    {
                        activatePowerOff[i].SetActive(invertResults ? false : true);
                    }
                }


                SequenceObjects(false);
            }

            if (isPowerOn)
                isPowerOn = false;
        }

        /// <summary>
        /// Tell all the SequenceObjects on our list to play
        /// </summary>
        void SequenceObjects(bool value)
        {
            // Null entries are skipped, so empty slots in the list are allowed.
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i])
                {
                    objects[i].Play(value);
                }
            }
        }
    }
}
