/*
 * Drives a crusher piston from one float, currentState, that cycles through four unit ranges. The
 * range [0,1) holds contracted, [1,2) extends, [2,3) holds extended and [3,4) contracts, then the
 * value wraps back to 0. While activated and canMove is true, each UpdateSim advances the state,
 * using UpdatePistonButton when the first link is a ButtonProp and UpdatePiston otherwise.
 * UpdateCrusherPosition then turns the state into a piston height, moves the dynamic object by the
 * difference and rescales the shaft. Linked props set canMove through FunctionSet, and start and
 * end sounds play when the movement delta changes to or from zero.
 */
using UnityEngine;
using System.Collections.Generic;

namespace AlriVex
{
    public class Crusher : Actionable
    {
        //------------------------------------------------------------------------
        // Constants

        public const int CONTRACTED_STATE = 0;
        public const int EXTENDED_STATE = 2;

        /// <summary>
        /// Piston local y sits at -pistonHeightRadius when contracted and at length -
        /// pistonHeightRadius when extended. With length 4 these are -0.5 and 3.5.
        /// </summary>
        private const float pistonHeightRadius = 0.5f;
        private const float pistonHeightOffset = 1.5f;

        //------------------------------------------------------------------------
        // Save Fields

        [SaveField(10, "MS")] public float moveSpeed = 2;
        /// <summary>
        /// Stroke distance. Together with moveSpeed it sets travel time, since each step adds 0.01
        /// * moveSpeed / length to the state.
        /// </summary>
        [SaveField(15, "L")] public float length = 4;
        [SaveField(18, "CS")] public Property<float> currentState;
        /// <summary>
        /// Hold time in UpdatePiston. Each step inside a hold range adds 1 / currentDelay, so the
        /// default of 2 holds for two steps, and 0 skips the hold.
        /// </summary>
        [SaveField(11, "DD")] public Property<int> currentDelay;
        /// <summary>
        /// When true, UpdatePiston skips the next hold and clears the flag.
        /// </summary>
        [SaveField(12, "S")] public Property<bool> skipFirstDelay;  
        /// <summary>
        /// Gates all movement. The status dot mirrors it.
        /// </summary>
        [SaveField(13, "LOP")] public Property<bool> canMove;   
        /// <summary>
        /// Chooses which holds in UpdatePiston wait for currentDelay: contracted, extended or both.
        /// </summary>
        [SaveField(17, "D")] public Piston.Delay delay;

        [Header("Crusher")]
        public SpriteRenderer statusDot;
        public Transform pistonTransform;
        public int shaftScaleFactor;
        public Transform shaftTransform;
        public PhysicsObject shaftPhysicsObject;
        public AnimationCurve moveCurve;
        public static List<string> stateStrings = new List<string> { "Contracted", "Extended" };
        public static List<string> DelayStrings = new List<string> { "Contracted", "Extended", "Both" };

        /// <summary>
        /// Movement delta from the previous activated UpdateSim, used to detect when movement
        /// starts and stops.
        /// </summary>
        private float prevDelta;

        public Crusher()
        {

        }

        public override bool CanRotate()
        {
            return true;
        }

        public override bool Changed()
        {
            return currentState.IsDifferent;
        }

        public override bool CanSaveMidGame()
        {
            return true;
        }

        public override void Init()
        {
            currentState = new Property<float>(CONTRACTED_STATE);
            canMove = new Property<bool>(false);
            currentDelay = new Property<int>(2);
            skipFirstDelay = new Property<bool>(false);
            UpdateShaftOrientation();
            UpdateCrusherPosition();
        }

        public void UpdateShaftOrientation()
        {
            // Counts rotation in quarter turns. At 0 and 180 degrees the count is even and the
            // shaft blocks only left and right; at 90 and 270 it blocks only up and down.
            if (Mathf.RoundToInt(transform.eulerAngles.z / 90) % 2 == 0)
            {
                shaftPhysicsObject.collisionUp = PhysicsCat.none;
                shaftPhysicsObject.collisionDown = PhysicsCat.none;
                shaftPhysicsObject.collisionLeft = PhysicsCat.everything;
                shaftPhysicsObject.collisionRight = PhysicsCat.everything;
            }
            else
            {
                shaftPhysicsObject.collisionUp = PhysicsCat.everything;
                shaftPhysicsObject.collisionDown = PhysicsCat.everything;
                shaftPhysicsObject.collisionLeft = PhysicsCat.none;
                shaftPhysicsObject.collisionRight = PhysicsCat.none;
            }
        }

        public override void Activate(bool activate)
        {
            base.Activate(activate);
            // Interpolation of the dynamic object is on only while the crusher is activated.
            myDynamicObject.interpolate = activate;
        }

        public override void HidePuzzleGraphics(bool hide)
        {
            // Intentionally left blank
        }

        public override void UpdateSim()
        {
            float delta = 0.0f;
            // Only the first link is checked to choose the button-driven path.
            if ((isActivated && linkProp != null && linkProp.Count > 0 && linkProp[0].GetType() == typeof(ButtonProp) && canMove.Value))
            {
                UpdatePistonButton();
                delta = UpdateCrusherPosition();
            }
            else if (isActivated && canMove.Value)
            {
                UpdatePiston();
                delta = UpdateCrusherPosition();
            }

            if (isActivated)
            {
                // The start sound plays when movement begins after a still step. The end sound
                // plays when movement stops after a moving step.
                if (prevDelta == 0f && delta != 0f)
                {
                    UpdateAudio(true);
                }
                else if (prevDelta != 0f && delta == 0f)
                {
                    UpdateAudio(false);
                }
                prevDelta = delta;
            }
        }

        private void UpdatePistonButton()
        {
            // Update it off of moveSpeed and length.
            float delta = 0.01f / ((length / moveSpeed));

            // Length 4 and moveSpeed 2 give 0.005 per step, or 200 steps per stroke. Reaching 2
            // ends the extension: the state is set to 2 and canMove is cleared, so each button
            // press gives one half-stroke.
            if (currentState.Value < CONTRACTED_STATE + 2f && currentState.Value + delta >= CONTRACTED_STATE + 2f)
            {
                currentState.Value = EXTENDED_STATE;
                canMove.Value = false;
            }
            else if (currentState.Value < EXTENDED_STATE + 2f && currentState.Value + delta >= EXTENDED_STATE + 2f)
            {
                // Reaching 4 ends the contraction. The state becomes 0, the check below moves it
                // to 1 (the start of the extend range), and canMove is cleared.
                currentState.Value = CONTRACTED_STATE;
                canMove.Value = false;
            }
            else
            {
                currentState.Value += delta;
                currentState.Value = Mathf.Repeat(currentState.Value, EXTENDED_STATE + 2.0f);
            }

            // Handle any contraction/extended delay
            if (currentState.Value >= CONTRACTED_STATE && currentState.Value < CONTRACTED_STATE + 1.0f)
            {
                // In button mode the holds are passed at once, so 0.005 becomes 1.005 and 2.005
                // becomes 3.005. The extended test is strict, so a state of exactly 2 set above
                // stays in place while the crusher waits.
                currentState.Value += 1.0f;
            }
            else if (currentState.Value > EXTENDED_STATE && currentState.Value < EXTENDED_STATE + 1.0f)
            {
                currentState.Value += 1.0f;
            }
        }

        private void UpdatePiston()
        {
            float delta = 0.0f;
            if (currentState.Value >= CONTRACTED_STATE && currentState.Value < CONTRACTED_STATE + 1)
            {
                if ((delay != Piston.Delay.contracted && delay != Piston.Delay.both)
                    || currentDelay.Value == 0 || skipFirstDelay.Value == true)
                {
                    // A delta of 1 jumps straight out of the hold, for example from 0.0 to 1.0.
                    delta += 1;
                    skipFirstDelay.Value = false;
                }
                else
                {
                    // 0.01 / (currentDelay / 100) equals 1 / currentDelay. For example,
                    // currentDelay 100 gives 0.01 per step, a hold of 100 steps.
                    delta = (0.01f / (((float)(currentDelay.Value) / 100)));
                }
            }
            else if (currentState.Value >= EXTENDED_STATE && currentState.Value < EXTENDED_STATE + 1)
            {
                if ((delay != Piston.Delay.extended && delay != Piston.Delay.both) ||
                    currentDelay.Value == 0 || skipFirstDelay.Value == true)
                {
                    delta += 1;
                    skipFirstDelay.Value = false;
                }
                else
                {
                    delta = (0.01f / (((float)(currentDelay.Value) / 100)));
                }
            }
            else
            {
                float speed = length / moveSpeed;
                // Travel uses the same rate as the button path, 1 / (100 * length / moveSpeed).
                // Length 4 and moveSpeed 2 give 0.005 per step.
                float timeToComplete = 1.0f / (100 * speed);
                delta = timeToComplete;
            }

            currentState.Value += delta;
            // Wraps the state into [0,4). For example, 3.998 + 0.005 becomes 0.003.
            currentState.Value = Mathf.Repeat(currentState.Value, ((CONTRACTED_STATE + 1) + (EXTENDED_STATE + 1)));
        }

        private void UpdateAudio(bool start)
        {
            if(start)
                ContentManager_Audio.SetEvent("Crusher_Start", true);
            else
                ContentManager_Audio.SetEvent("Crusher_End", true);
        }

        public float UpdateCrusherPosition()
        {
            float delta = 0.0f;
            if (currentState.Value >= CONTRACTED_STATE && currentState.Value < CONTRACTED_STATE + 1)
            {
                // In a hold the target is the fixed end position. The delta is the distance still
                // to go, so it drops to zero once the piston arrives.
                delta = (-pistonHeightRadius) - pistonTransform.localPosition.y;
            }
            else if (currentState.Value >= EXTENDED_STATE && currentState.Value < EXTENDED_STATE + 1)
            {
                delta = (length - pistonHeightRadius) - pistonTransform.localPosition.y;
            }

            // Transitioning between states.
            if (currentState.Value >= CONTRACTED_STATE + 1 && currentState.Value < EXTENDED_STATE)
            {
                // The curve maps progress through the range onto the stroke. The delta is the step
                // from the current height to that point.
                float progress = moveCurve.Evaluate(currentState.Value - (CONTRACTED_STATE + 1));               //Move from 0 to Length
                float distance = Mathf.Lerp(-pistonHeightRadius, (length - pistonHeightRadius), progress);      //Lerp over the distance using the progress calculated using the animationCurve
                delta = distance - pistonTransform.localPosition.y;                                      //calculate the changed position based on the current position
            }
            else if (currentState.Value >= EXTENDED_STATE + 1 && currentState.Value <= (EXTENDED_STATE + (CONTRACTED_STATE + 2)))
            {
                float progress = moveCurve.Evaluate(currentState.Value - (EXTENDED_STATE + 1));                 //Move from Length to 0, same amount as from 0 to Length
                float distance = Mathf.Lerp((length - pistonHeightRadius), -pistonHeightRadius, progress);      //Lerp over the distance using the progress calculated using the animationCurve
                delta = distance - pistonTransform.localPosition.y;                                      //calculate the changed position based on the current position
            }
                        
            if (delta != 0f)
            {
                // The delta is along the piston's local up axis, converted to a world direction
                // for the dynamic object.
                myDynamicObject.Translate(pistonTransform.TransformDirection(0.0f, delta, 0.0f));
                UpdateShaft();
                dirtyTime = 1;
            }

            // The return value feeds the start and end sounds in UpdateSim.
            return delta;
        }

        public void UpdateShaft()
        {
            // Shaft y scale is (pistonY + 0.6) * shaftScaleFactor. With a factor of 1, y -0.5
            // gives 0.1 and y 3.5 gives 4.1.
            shaftTransform.localScale = new Vector3(shaftTransform.localScale.x, ((pistonTransform.localPosition.y * shaftScaleFactor) + 0.6f * shaftScaleFactor), shaftTransform.localScale.z);
        }
        
        public override void EntityStart()
        {
            base.EntityStart();
            UpdateShaftOrientation();

            canMove.OnChanged = CanMoveChanged;
            // Called after the handler is hooked so the status dot can match the loaded canMove.
            canMove.Changed();
            // Places the piston at the height of the loaded state.
            UpdateCrusherPosition();
        }

        public void CanMoveChanged(bool value)
        {
            statusDot.enabled = value;
        }

        protected override void HardResetProp()
        {
            // A hard reset also stops the crusher. The soft reset below keeps canMove.
            canMove.ResetValue();
            currentState.ResetValue();
            UpdateCrusherPosition();
            currentDelay.ResetValue();
            skipFirstDelay.ResetValue();
            base.HardResetProp();
        }

        protected override void SoftResetProp()
        {
            currentState.ResetValue();
            UpdateCrusherPosition();
            currentDelay.ResetValue();
            skipFirstDelay.ResetValue();
            // A soft reset also clears forces on the dynamic object and does not call the base
            // reset.
            myDynamicObject.ClearForces();
        }

        public override void FunctionSet(Prop callerEntity, bool value)
        {
            if (callerEntity.GetType() == typeof(ButtonProp))
            {
                // A button can only start the crusher. Its false value and any press while the
                // crusher is moving are ignored, and UpdatePistonButton stops it after each
                // half-stroke.
                if (value && !canMove.Value)
                {
                    canMove.Value = true;
                }
            }
            else
            {
                // Other callers set canMove directly, so the crusher runs while their value is
                // true.
                canMove.Value = value;
            }
        }

        public override void OnDestroyProp()
        {
            base.OnDestroyProp();
        }
    }
}
