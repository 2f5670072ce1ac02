/*
 * Plays the assigned PlayableDirector when E is pressed while an FPC-tagged collider is inside
 * this trigger. Entering the trigger sets inReach and leaving clears it.
 */
using AlriVex;
using UnityEngine;
using UnityEngine.Playables;

namespace AlriVex
{
    public class FPCInteractable : MonoBehaviour
    {
        public PlayableDirector director;
        private bool inReach;

        void Update()
        {
            if (inReach && Input.GetKeyDown(KeyCode.E))
            {
                this.director.Play();
            }
        }

        public void OnTriggerEnter(Collider other)
        {
            if (other.tag == "FPC")
            {
                this.inReach = true;
            }
        }

        public void OnTriggerExit(Collider other)
        {
            if (other.tag == "FPC")
            {
                this.inReach = false;
            }
        }

    }

}
