using UnityEngine;

namespace AlriVex
{
    public class PlayerAnimator : MonoBehaviour
    {
        protected Animator animator;

        public bool ikActive = false;
        public Transform rightHandObj = null;
        public Transform lookObj = null;

        [Range(0, 1)]
        public float weight;

        void Start()
        {
            animator = GetComponent<Animator>();
        }
        //a callback for calculating IK
        void OnAnimatorIK()
        {
            if (animator)
            {
                //if the IK is active, set the position and rotation directly to the goal. 
                if (ikActive)
                {

                    // Set the right hand target position and rotation, if one has been assigned
                    if (rightHandObj != null)
                    {
                        animator.SetIKPositionWeight(AvatarIKGoal.RightHand, weight);
                        animator.SetIKRotationWeight(AvatarIKGoal.RightHand, weight);
                        animator.SetIKPosition(AvatarIKGoal.RightHand, rightHandObj.position);
                        animator.SetIKRotation(AvatarIKGoal.RightHand, rightHandObj.rotation);
                    }
                }

                //if the IK is not active, set the position and rotation weights of the hand back to zero
                else
                {
                    animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 0);
                    animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 0);
                }
            }
        }
    }
}
