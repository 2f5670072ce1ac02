/*
 * Drives a 3D skinned player body from a PlayerMotorBest. After SetPlayerController stores the
 * motor, UpdateAnimation and UpdateAudio read its velocity, grounded, latched and direction state
 * on each call. UpdateAnimation turns that state into Animator parameters and body turns, and
 * UpdateAudio turns it into step, jump and landing sound events. Turning goes through FaceForward,
 * FaceRight and FaceLeft, which rotate skinRoot about Y and keep the last Euler angles in rot;
 * PauseAnimation and ClearAnimation reuse rot when they snap the body forward.
 * UpdateHatOrientation swaps the front and side hat sprites to match the facing, and the latched
 * float eases the Animator's second layer while the motor is latched.
 */
using UnityEngine;

namespace AlriVex
{


    public class Player_Skin_Male : Player_Skin
    {

        /// <summary>
        /// Set only by SetPlayerController; PauseAnimation, UpdateAudio and UpdateAnimation
        /// dereference it, so that call must come first.
        /// </summary>
        private PlayerMotorBest playerMotor;

        public Animator animator;
        public GameObject skinRoot;
        /// <summary>
        /// Index-matched with hatSides: WearHat reads the same index from both arrays, so both need
        /// an entry at any index passed in.
        /// </summary>
        public Sprite[] hatFronts;
        public Sprite[] hatSides;
        public SpriteRenderer hatFront;
        public SpriteRenderer hatSide;

        public SkinnedMeshRenderer skinnedMesh;

        public Material flattenMat;

        public Transform attachPoint;

        public override Transform AttachPoint
        {
            get
            {
                return attachPoint;
            }
        }

        public override float MoveSpeed
        {
            get
            {
                return 6;
            }
        }

        public override bool CanJump
        {
            get
            {
                return true;
            }
        }

        public override float Gravity
        {
            get
            {
                return -40;
            }
        }

        /// <summary>
        /// Distance per footstep in the units UpdateAudio accumulates. The walk stride applies
        /// while unlatched, and the two crate strides apply while latched and pushing or pulling.
        /// </summary>
        public float stride = 1.7f;
        public float stride_Crate_Push = 1.3f;
        public float stride_Crate_Pull = 1.05f;

        /// <summary>
        /// Rates per second for easing pushPull and the latched layer weight; at 5, a full change
        /// from 0 to 1 takes 0.2 seconds.
        /// </summary>
        private const float PUSHPULL_SMOOTH = 5;
        private const float LATCHED_SMOOTH = 5;

        private float pushPull;

        public void Awake()
        {
            skinnedMesh.sortingLayerID = SortingLayer.NameToID("Default");
            skinnedMesh.sortingOrder = 10;
        }

        public override void SetPlayerController(PlayerMotorBest player)
        {
            playerMotor = player;
        }

        public override void PauseAnimation(bool pause)
        {
            if (animator)
            {
                animator.SetFloat("xVel", 0);

                // While latched, UpdateAnimation holds the facing toward latchDir, so only the
                // free body is snapped forward; rot keeps the x and z angles stored by the last
                // Face call.
                if (!playerMotor.latched)
                {
                    rot.y = 0;
                    skinRoot.transform.eulerAngles = rot;
                }

                UpdateHatOrientation();
            }
        }

        public override void ClearAnimation()
        {
            if (animator && animator.isActiveAndEnabled)
            {
                animator.SetFloat("xVel", 0);
                animator.SetFloat("yVel", 0);
                // Jumps straight to the base horizontal state and drops layer 1's weight to 0; the
                // latched float is not reset, so the next UpdateAnimation restores the layer
                // weight from it.
                animator.Play("Base Layer.Horizontal 0");
                animator.SetLayerWeight(1, 0);

                rot.y = 0;
                skinRoot.transform.eulerAngles = rot;
                UpdateHatOrientation();
            }
        }

        public override void SetDepth(float value)
        {
            flattenMat.SetFloat("_Depth", value);
        }

        public override void SetColorLayer(float r)
        {
            Color col = flattenMat.color;
            // Only the red channel changes; green, blue and alpha keep their material values.
            col.r = r;
            flattenMat.color = col;
        }

        public override void HideVisual(bool value)
        {
            skinnedMesh.enabled = !value;
        }

        public override void SetSkinEnabled(bool value)
        {
            animator.enabled = value;
            skinnedMesh.enabled = value;


        }

        /// <summary>
        /// Last Euler angles written by a Face method; PauseAnimation and ClearAnimation zero only
        /// its y.
        /// </summary>
        private Vector3 rot;
        private float lastFrameXVel;
        /// <summary>
        /// Footstep state for UpdateAudio: distance since movement began, steps already played, and
        /// the stride used on the last call, whose change resets the other two.
        /// </summary>
        public float accumulatedDistance;
        public float steps;
        public float stride_Prev;
        public void UpdateHatOrientation()
        {
            // Uses the world X of the body's forward axis. Facing forward (y 0) gives 0 and the
            // front sprite, while facing right or left (y ±90) gives ±1 and the side sprite; the
            // switch comes at about 64 degrees of turn.
            if (Mathf.Abs(skinRoot.transform.TransformDirection(Vector3.forward).x) < 0.9f)
            {//front
                hatFront.enabled = true;
                hatSide.enabled = false;
            }
            else
            {
                hatFront.enabled = false;
                hatSide.enabled = true;
            }
        }

        public override void WearHat(int index)
        {
            hatFront.sprite = hatFronts[index];
            hatSide.sprite = hatSides[index];
        }

        public override Sprite GetHatSprite(int index)
        {
            return hatSides[index];
        }

        public override void UpdateAudio()
        {
            float t = 0;
            if (playerMotor.grounded)
            {
                // Per-call distance, scaled by 0.01 and not by frame time; airborne calls count as
                // zero, which resets the step counters below.
                t = Mathf.Abs(playerMotor.velocity.x * 0.01f);
            }
            // Remaps lastDirection.x from -latchDir..latchDir to 0..1; with latchDir 1, a
            // direction of +1 gives 1 (pull) and -1 gives 0 (push).
            float pushPullDirection = Map(playerMotor.lastDirection.x, -1 * playerMotor.latchDir, 1 * playerMotor.latchDir, 0, 1);

            float stride_Current = 0;
            if (!playerMotor.latched)
            {
                stride_Current = stride;
            }
            else
            {
                // Only an exact 1 counts as pulling; every other value, including in-between
                // directions, uses the push stride.
                if (pushPullDirection == 1)
                {//// PULL
                    stride_Current = stride_Crate_Pull;
                }
                else
                {//// PUSH
                    stride_Current = stride_Crate_Push;
                }
            }

            // Keeping the old distance would count it in the new stride's steps, so both counters
            // restart when the stride changes.
            if (stride_Current != stride_Prev)
            {
                accumulatedDistance = 0;
                steps = 0;
            }
            stride_Prev = stride_Current;

            // The first moving call after rest plays a step at once instead of waiting a full
            // stride.
            if(t != 0 && accumulatedDistance == 0){
                ContentManager_Audio.SetEvent("Player_Step", true);
            }

            accumulatedDistance += t;
            // Example: with stride 1.7 and x velocity 6, each call adds 0.06, so the next step
            // plays after 29 calls (1.74 / 1.7 floors to 1). At most one step plays per call, even
            // if more than one stride was crossed.
            float next = Mathf.Floor(accumulatedDistance / stride_Current);
            if (next > steps)
            {
                ContentManager_Audio.SetEvent("Player_Step", true);
                steps++;
            }
            // Stopping or leaving the ground clears the counters, so the next movement starts with
            // the immediate step above.
            if (t == 0 && accumulatedDistance != 0)
            {
                steps = 0;
                accumulatedDistance = 0;
            }

            // Edge detection on the motor's grounded flags: only leaving the ground while rising
            // counts as a jump, so walking off a ledge plays no jump sound.
            if (playerMotor.lastFrameGrounded && !playerMotor.grounded && playerMotor.velocity.y > 0)
            {
                //Just Jumped
                ContentManager_Audio.SetEvent("Player_Jump", true);
            }

            if (!playerMotor.lastFrameGrounded && playerMotor.grounded)
            {
                //Just Landed
                ContentManager_Audio.SetEvent("Player_Landing", true);
            }
        }

        public override void UpdateAnimation()
        {

            float horizontal = playerMotor.HorizontalAnim();
            UpdateHatOrientation();

            // pushPull slides toward the same 0..1 push/pull value as in UpdateAudio at
            // PUSHPULL_SMOOTH per second, so the Direction blend changes over 0.2 seconds instead
            // of snapping.
            pushPull = Mathf.MoveTowards(pushPull, Map(playerMotor.lastDirection.x, -1 * playerMotor.latchDir, 1 * playerMotor.latchDir, 0, 1), PUSHPULL_SMOOTH * Time.deltaTime);
            animator.SetFloat("Direction", pushPull);

            // Eases the second Animator layer's weight toward 1 while latched and toward 0
            // otherwise.
            latched = Mathf.MoveTowards(latched, playerMotor.latched ? 1 : 0, LATCHED_SMOOTH * Time.deltaTime);
            animator.SetLayerWeight(1, latched);

            if (Input.GetKeyDown(KeyCode.Q))
            {
                animator.SetTrigger("Pickup");
            }

            animator.SetFloat("xVel", Mathf.Abs(horizontal));
            animator.SetFloat("yVel", playerMotor.velocity.y);
            animator.SetBool("Grounded", playerMotor.grounded);
            animator.SetBool("LastFrameGrounded", playerMotor.lastFrameGrounded);

            if (!playerMotor.lastFrameGrounded && playerMotor.grounded)
            {//i just manually scale the verticle velocity value when the player lands, into a multiplyer so i can make him more squishy on hard lands

                // Maps landing speed to 0..1, where 1 is the softest landing. A last-frame y
                // velocity of -7 gives 1 - 0.5 = 0.5, a speed of 14 or more gives 0, and an exact
                // zero also gives 0.
                float velocityMultiplyerToUse = playerMotor.lastFrameYvel == 0 ? 0 : 1 - Mathf.Clamp01(Mathf.Abs(playerMotor.lastFrameYvel) / 14);
                animator.SetFloat("yLandVel", velocityMultiplyerToUse);

            }

            if (!playerMotor.latched)
            {
                // When idle, the body turns to face forward only while Hands.IsEmpty is true;
                // otherwise it keeps its side facing.
                if (Mathf.Abs(horizontal) < 0.001f)
                {
                    if (Hands.IsEmpty)
                    {
                        FaceForward();
                    }

                }
                else
                {
                    // Mathf.Sign returns 1 for zero, but near-zero input already took the idle
                    // branch, so here the sign follows the direction of motion.
                    if (Mathf.Sign(horizontal) == 1)
                    {
                        FaceRight();
                    }
                    else
                    {
                        FaceLeft();
                    }
                }
            }
            else
            {
                // While latched, the body faces against latchDir: a positive latchDir faces left,
                // a negative one faces right, and zero counts as positive.
                if (Mathf.Sign(playerMotor.latchDir) == 1)
                {
                    FaceLeft();
                }
                else
                {
                    FaceRight();
                }
            }
        }

        /// <summary>
        /// Turn rate in degrees per second; a 90 degree turn takes 0.1 seconds.
        /// </summary>
        const float ANGLE_PER_SECOND = 900;
        public void FaceForward()
        {
            if (skinRoot.transform.eulerAngles.y != 0)
            {
                rot = skinRoot.transform.eulerAngles;
                rot.y = Mathf.MoveTowardsAngle(rot.y, 0, ANGLE_PER_SECOND * Time.deltaTime);
                skinRoot.transform.eulerAngles = rot;
            }
        }

        public void FaceRight()
        {
            if (skinRoot.transform.eulerAngles.y != 90)
            {
                rot = skinRoot.transform.eulerAngles;
                rot.y = Mathf.MoveTowardsAngle(rot.y, 90, ANGLE_PER_SECOND * Time.deltaTime);
                skinRoot.transform.eulerAngles = rot;
            }
        }

        public void FaceLeft()
        {
            // eulerAngles.y reads in 0 to 360, so this pose reads 270 and the check never matches;
            // MoveTowardsAngle treats 270 and -90 as the same angle and holds the body there.
            if (skinRoot.transform.eulerAngles.y != -90)
            {
                rot = skinRoot.transform.eulerAngles;
                rot.y = Mathf.MoveTowardsAngle(rot.y, -90, ANGLE_PER_SECOND * Time.deltaTime);
                skinRoot.transform.eulerAngles = rot;
            }
        }

        private float Map(float s, float a1, float a2, float b1, float b2)
        {
            // Linear remap of s from a1..a2 to b1..b2, without clamping, so values outside a1..a2
            // land outside b1..b2; equal a1 and a2 divide by zero.
            return b1 + (s - a1) * (b2 - b1) / (a2 - a1);
        }

        /// <summary>
        /// Eased 0..1 weight for Animator layer 1, separate from the motor's bool latched;
        /// ClearAnimation zeroes the layer but not this value.
        /// </summary>
        public float latched;
    }
}
