/*
 * Forwards this object's frame-to-frame movement and rotation to CameraFollow, limited to the axes
 * switched on by the pos and rot flags. It acts every frame when isGlobal is set, otherwise only
 * while a collider tagged MainCamera is inside its trigger. Each change is measured from the
 * stored last-frame values, and the direct flags pick Move_Direct or RotateDirect over Move or
 * Rotate.
 */
using UnityEngine;

namespace AlriVex
{
    public class FollowObject : MonoBehaviour
    {
        #region Transform

        [ReadOnly]
        public Vector3 lastFramePos;
        [ReadOnly]
        public Vector3 lastFrameRot;

        #endregion

        public bool isGlobal;
        public bool directMovement;
        public bool directRotation;

        public bool posX;
        public bool posY;
        public bool posZ;

        public bool rotX;
        public bool rotY;
        public bool rotZ;

        [ReadOnly]
        public bool inTrigger;

        // Use this for initialization
        private void Awake()
        {
            lastFramePos = transform.position;
            lastFrameRot = transform.eulerAngles;
        }

        /// <summary>
        /// Update position and rotation
        /// </summary>
        private void LateUpdate()
        {
            if (isGlobal || inTrigger)
            {
                //Position
                if (posX || posY || posZ)
                {
                    // Change since the stored position, with disabled axes zeroed: moving from
                    // (0,0,0) to (1,2,0) with posY off passes (1,0,0).
                    Vector3 worldPos = transform.position - lastFramePos;

                    if (!posX) worldPos.x = 0.0f;
                    if (!posY) worldPos.y = 0.0f;
                    if (!posZ) worldPos.z = 0.0f;

                    if (directMovement)
                    {
                        CameraFollow.Move_Direct(worldPos);
                    }
                    else
                    {
                        CameraFollow.Move(worldPos);
                    }

                    // Stored only while some position axis is enabled.
                    lastFramePos = transform.position;
                }

                //Rotation
                if (rotX || rotY || rotZ)
                {
                    Vector3 angle = transform.eulerAngles - lastFrameRot;

                    if (!rotX) angle.x = 0.0f;
                    if (!rotY) angle.y = 0.0f;
                    if (!rotZ) angle.z = 0.0f;

                    if (directRotation)
                    {
                        CameraFollow.RotateDirect(angle);
                    }
                    else
                    {
                        CameraFollow.Rotate(angle);
                    }
                    
                    // Stored after forwarding so the next frame sends only rotation made since
                    // this one.
                    lastFrameRot = transform.eulerAngles;
                }
            }
        }

        public void OnTriggerEnter(Collider other)
        {
            if (other.tag == "MainCamera")
            {
                // Resetting the baseline on entry keeps movement made outside the trigger from
                // being passed on as one large jump.
                lastFramePos = transform.position;
                lastFrameRot = transform.eulerAngles;

                inTrigger = true;
            }
        }

        public void OnTriggerExit(Collider other)
        {
            if (other.tag == "MainCamera")
            {
                inTrigger = false;
            }
        }
    }
}
