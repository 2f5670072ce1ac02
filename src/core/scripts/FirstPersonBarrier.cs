using UnityEngine;

namespace AlriVex {
    [RequireComponent(typeof(BoxCollider))]
    public class FirstPersonBarrier : MonoBehaviour {
        // If true, signals to the FPC that it shouldn't move this way
        [ReadOnly]
        public bool playerInReach;

        // The direction to restrict it going
        public Vector3 direction;

        void OnTriggerEnter(Collider other) {
            if (other.gameObject.tag == "FPC") {
                // Set the restriction on the fpc
                playerInReach = true;
                FirstPersonController_Brain.SetVelocityClamp(direction);
            }
        }

        void OnTriggerExit(Collider other) {
            if (other.gameObject.tag == "FPC") {
                playerInReach = false;

                // Reset restriction
                FirstPersonController_Brain.SetVelocityClamp(Vector3.zero);

            }
        }
    }
}
