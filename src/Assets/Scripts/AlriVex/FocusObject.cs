/*
 * While a collider tagged tagToActivate is inside this object's trigger, LateUpdate tilts the
 * camera through CameraFollow by an amount that grows with the follow target's x and y offset from
 * this object. Leaving the trigger resets that rotation to zero, and nothing is applied in puzzle
 * mode.
 */
using UnityEngine;

namespace AlriVex
{
    [RequireComponent(typeof(SphereCollider))]
    public class FocusObject : MonoBehaviour
    {
        //The object we are focusing on
        private Transform focusPoint;
        public float radius;
        public float angle;

        [ReadOnly]
        public bool inReach;

        public string tagToActivate = "MainCamera";

        // Use this for initialization
        public void Start()
        {
            focusPoint = transform;
        }

        private void LateUpdate()
        {
            if (!inReach || !focusPoint || GameManager.GetGameState() == GameState.puzzleMode)
                return;

            //Calculate distance
            Vector2 dist = focusPoint.position - CameraFollow.GetTargetPosition();

            Vector2 rot = Vector3.zero;

            // Tilt grows linearly to the full angle at radius: angle 10, radius 5 and an x offset
            // of 2.5 give 5, and larger offsets clamp to 10.
            rot.y = (angle * Mathf.Clamp01(Mathf.Abs(dist.x) / radius));
            rot.x = (angle * Mathf.Clamp01(Mathf.Abs(dist.y) / radius));
            rot.y *= Utilities.Sign(dist.x);
            rot.x *= Utilities.Sign(-dist.y);

            CameraFollow.SetRotation(rot, true);
        }

        public void OnTriggerEnter(Collider other)
        {
            if (other.tag == tagToActivate)
            {
                inReach = true;
            }
        }

        public void OnTriggerExit(Collider other)
        {
            if (other.tag == tagToActivate)
            {
                inReach = false;
                CameraFollow.SetRotation(Vector3.zero, true);
            }
        }

        private void OnDrawGizmos()
        {
            Gizmos.DrawRay(transform.position, Vector3.right * radius);
        }
    }
}
