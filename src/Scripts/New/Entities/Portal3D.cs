/*
 * Tracks WorldBridge objects overlapping the portal through trigger events. When two portals are
 * linked, it hides both bridge bases and enables each bridge that both portals track. ResetProp
 * disables all tracked bridges and shows the base again. On the first after-start call, a
 * coroutine removes the portal's Rigidbody and BoxCollider one frame later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AlriVex
{
    public class Portal3D : Prop3D
    {
        public GameObject bridgeBase;
        [ReadOnly]
        public List<WorldBridge> bridges;

        /// <summary>
        /// Stops the cleanup from starting again on later EntityAfterStart calls.
        /// </summary>
        private bool firstLoadHappened;
        public override void EntityAfterStart()
        {
            base.EntityAfterStart();

            if (!firstLoadHappened)
            {
                StartCoroutine(Cleanup());
            }

            firstLoadHappened = true;

        }

        IEnumerator Cleanup()
        {
            // Waits one frame, so the physics components still exist during the frame in which the
            // entity starts.
            yield return null;

            Rigidbody rb;
            BoxCollider bc;

            rb = gameObject.GetComponent<Rigidbody>();
            bc = gameObject.GetComponent<BoxCollider>();

            Destroy(rb);
            Destroy(bc);
        }
        public void OnTriggerEnter(Collider other)
        {
            // Only objects tagged WorldBridge are tracked; on exit List.Remove drops the first
            // matching entry, so the list follows the current overlaps.
            if (other.tag == "WorldBridge")
            { bridges.Add(other.gameObject.GetComponent<WorldBridge>()); }
        }
        public void OnTriggerExit(Collider other)
        {
            if (other.tag == "WorldBridge")
            { bridges.Remove(other.gameObject.GetComponent<WorldBridge>()); }
        }

        public void EnableBridge(Portal3D B, Link3D assignedLink)
        {
            EnableBase(false);
            B.EnableBase(false);

            Portal3D A = this;

            // The nested loops find bridges present in both lists. For example, A with [b1, b2]
            // and B with [b2, b3] enables only b2; a bridge listed twice is enabled more than
            // once.
            for (int i = 0; i < A.bridges.Count; i++)
            {
                for (int x = 0; x < B.bridges.Count; x++)
                {
                    if (A.bridges[i] == B.bridges[x])
                    {
                        A.bridges[i].EnableBridge(true, assignedLink);
                    }
                }
            }
        }

        public void EnableBase(bool value)
        {
            bridgeBase.SetActive(value);
        }


        public override void ResetProp()
        {
            // Every tracked bridge is disabled, whichever link enabled it, and then the base is
            // shown.
            for (int i = 0; i < bridges.Count; i++)
            {
                bridges[i].EnableBridge(false);
            }
            EnableBase(true);

        }




    }
}
