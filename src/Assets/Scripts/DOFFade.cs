/*
 * Tracks whether a collider is inside this trigger, setting the flag on enter and clearing it on
 * exit, next to an integer depth-of-field target.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

namespace AlriVex
{
    public class DOFFade : MonoBehaviour
    {
        private bool inTrigger = false;
        public int targetDOF;
        void Start()
        {
        }


        void OnTriggerEnter(Collider other)
        {
            this.inTrigger = true;
        }
        void OnTriggerExit(Collider other)
        {
            this.inTrigger = false;

        }
    }
}
