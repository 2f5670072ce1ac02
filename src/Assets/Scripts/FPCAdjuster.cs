/*
 * Switches the player's move speed for an area. count tracks how many FPC-tagged colliders are
 * currently inside the trigger. The inside speed applies on the first entry, and the outside speed
 * only when the last one leaves. For example, with two colliders inside, one leaving drops count
 * to 1 and the inside speed stays.
 */
using AlriVex;
using UnityEngine;

namespace AlriVex {
    public class FPCAdjuster : MonoBehaviour
    {
        public float movespeedInside;
        public float movespeedOutside;

        public int count; 

        void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("FPC"))
            {
                if (this.count == 0 )
                    FirstPersonController_Brain.SetMovespeed( this.movespeedInside ); 

                this.count++;
            }
        }
        void OnTriggerExit(Collider other)
        {
            if (other.CompareTag("FPC"))
            {
                this.count--;

                if ( this.count == 0 )
                    FirstPersonController_Brain.SetMovespeed( this.movespeedOutside ); 
            }
        }
    }
}
