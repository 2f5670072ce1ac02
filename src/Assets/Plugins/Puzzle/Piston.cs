/*
 * Moves a piston head through a cycle held in one float state from 0 to 4: 0–1 rest contracted,
 * 1–2 extend, 2–3 rest extended, 3–4 retract, then wrap to 0. Each sim tick UpdateSim advances the
 * state, either as a free-running cycle with optional rests or as a single stroke per press when
 * the first linked prop is a button. UpdatePistonPosition then turns the state into a translation
 * and shaft stretch. FunctionSet toggles canMove, which gates motion and drives the status dot.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlriVex
{
    public class Piston : Actionable
    {
        public enum Delay
        {
            contracted,
            extended,
            both
        }

        [SaveField(18, "CS")] public Property<float> currentState;

        /// <summary>
        /// Each delayed rest tick adds 0.01 / (currentDelay / 100), so the default 2 gives 0.5 per
        /// tick and a two-tick rest.
        /// </summary>
        [SaveField(11, "DD")] public Property<int> currentDelay;

        [SaveField(12, "S")] public Property<bool> skipFirstDelay;

        [SaveField(13, "LOP")] public Property<bool> canMove;

        /// <summary>
        /// Chooses which rest phases wait for currentDelay; the others are passed in one tick.
        /// </summary>
        [SaveField(17, "D")] public Delay delay;

        [SaveField(10, "MS")] public float moveSpeed = 2f;

        [SaveField(15, "L")] public float length = 4f;

        [Header("Piston")] public SpriteRenderer statusDot;

        public Transform pistonTransform;

        public Transform pistonShaft;

        public PhysicsObject shaftPhysicsObject;

        /// <summary>
        /// The head rests at local y -0.5 when contracted and at length - 0.5 when extended.
        /// </summary>
        private const float pistonHeightRadius = 0.5f;

        private const float pistonHeightOffset = 1.5f;

        public const int CONTRACTED_STATE = 0;

        public const int EXTENDED_STATE = 2;

        private const string param1 = "extended";

        private const string param2 = "direction";

        public AnimationCurve moveCurve;

        public static List<string> stateStrings = new() { "Contracted", "Extended" };

        public static List<string> delayStrings = new() { "Contracted", "Extended", "Both" };

        public override bool CanRotate()
        {
            return true;
        }

        public override bool CanSaveMidGame()
        {
            return true;
        }

        public override void Init()
        {
            currentState = new Property<float>(0f);
            canMove = new Property<bool>(false);
            currentDelay = new Property<int>(2);
            skipFirstDelay = new Property<bool>(false);
            UpdateShaftOrientation();
            UpdatePistonPosition();
        }

        public void UpdateShaftOrientation()
        {
            // The z rotation is rounded to quarter turns. At 0 or 180 degrees (even) the shaft
            // blocks only sideways; at 90 or 270 (odd, e.g. 270 / 90 = 3) it blocks only
            // vertically.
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

        private void Start()
        {
        }

        public override void Activate(bool activate)
        {
            base.Activate(activate);
            myDynamicObject.interpolate = activate;
        }

        public override void HidePuzzleGraphics(bool hide)
        {
        }

        public override void UpdateSim()
        {
            // Button mode needs the first linked prop to be exactly a ButtonProp; a GetType
            // comparison excludes subclasses. Neither mode advances while canMove is false.
            if (isActivated && linkProp != null && linkProp.Count > 0 && linkProp[0].GetType() == typeof(ButtonProp) &&
                canMove.Value) UpdatePistonButton();
            else if (isActivated && canMove.Value) UpdatePiston();
        }

        private void UpdatePistonButton()
        {
            // With the defaults length 4 and moveSpeed 2 this is 0.005 per tick, so a stroke takes
            // 200 ticks.
            float increment = 0.01f / (length / moveSpeed);

            // Crossing 2 clamps the state to exactly 2 and stops motion until the next press.
            // Crossing 4 does the same at 0.
            if (currentState.Value < 2 && currentState.Value + increment >= 2)
            {
                currentState.Value = EXTENDED_STATE;
                canMove.Value = false;
            }
            else if (currentState.Value < 4 && currentState.Value + increment >= 4)
            {
                currentState.Value = CONTRACTED_STATE;
                canMove.Value = false;
            }
            else
            {
                currentState.Value += increment;
                currentState.Value = Mathf.Repeat(currentState.Value, 4);
            }

            // Button mode skips the rest phases. The 0 left by a finished retraction becomes 1,
            // the start of extension. A resumed piston going from 2 to 2.005 lands at 3.005, which
            // is retraction. Exactly 2 is excluded, so a finished extension stays put.
            if (currentState.Value >= 0f && currentState.Value < 1f) currentState.Value += 1f;
            else if (currentState.Value > 2 && currentState.Value < 3) currentState.Value += 1f;

            UpdatePistonPosition();
        }

        private void UpdatePiston()
        {
            float increment = 0;
            if (currentState.Value >= 0 && currentState.Value < 1)
            {
                // && binds tighter than ||, so the rest is skipped when this phase isn't delayed,
                // when currentDelay is 0 or when skipFirstDelay is set. An increment of 1 then
                // leaves the phase in one tick.
                if (delay != Delay.contracted && delay != Delay.both ||
                    (currentDelay.Value == 0 || skipFirstDelay.Value == true))
                {
                    increment = 1f;
                    skipFirstDelay.Value = false;
                }
                else
                {
                    // For example, currentDelay 50 gives 0.02 per tick, a 50-tick rest. A delay of
                    // 0 never reaches this division.
                    increment = 0.01f / (currentDelay.Value / 100f);
                }
            }
            else if (currentState.Value >= 2 && currentState.Value < 3)
            {
                if (delay != Delay.extended && delay != Delay.both ||
                    (currentDelay.Value == 0 || skipFirstDelay.Value == true))
                {
                    increment = 1f;
                    skipFirstDelay.Value = false;
                }
                else
                {
                    increment = 0.01f / (currentDelay.Value / 100f);
                }
            }
            else
            {
                float time = length / moveSpeed;
                increment = 1f / (100f * time);
            }

            currentState.Value += increment;
            // Wraps 4 back to 0 so the cycle repeats.
            currentState.Value = Mathf.Repeat(currentState.Value, 4);

            UpdatePistonPosition();
        }

        public void UpdatePistonPosition()
        {
            float increment = 0;
            // The target y for each phase is turned into a delta from the current y, so repeated
            // calls with an unchanged state move nothing.
            if (currentState.Value >= 0f && currentState.Value < 1f)
                increment = -pistonHeightRadius - pistonTransform.localPosition.y;
            else if (currentState.Value >= 2f && currentState.Value < 3f)
                increment = length - pistonHeightRadius - pistonTransform.localPosition.y;

            if (currentState.Value >= 1f && currentState.Value < 2f)
            {
                // Extension eases along moveCurve from -0.5 to length - 0.5. With a linear curve
                // and length 4, state 1.5 targets 1.5. Retraction runs the same curve in reverse.
                float x = moveCurve.Evaluate(currentState.Value - 1f);
                increment = Mathf.Lerp(-pistonHeightRadius, length - pistonHeightRadius,
                    x) - pistonTransform.localPosition.y;
            }
            else if (currentState.Value >= 3f && currentState.Value <= 4f)
            {
                float x = moveCurve.Evaluate(currentState.Value - 3f);
                increment = Mathf.Lerp(length - pistonHeightRadius, -pistonHeightRadius, x) -
                            pistonTransform.localPosition.y;
            }

            if (increment != 0)
            {
                // The delta runs along the head's own up axis converted to world space, so it
                // follows the piston's rotation.
                myDynamicObject.Translate(pistonTransform.TransformDirection(0, increment, 0));
                UpdatePistonShaft();
            }
        }

        public void UpdatePistonShaft()
        {
            // For example, head y -0.5 gives x scale 0.075 and y 3.5 gives 1.075.
            pistonShaft.localScale = new Vector3(0.2f + pistonTransform.localPosition.y / 4f, pistonShaft.localScale.y,
                pistonShaft.localScale.z);
        }

        public override void EntityStart()
        {
            base.EntityStart();

            UpdateShaftOrientation();

            // The handler is attached before Changed() is called, so that call can reach
            // CanMoveChanged and set the status dot.
            canMove.OnChanged = CanMoveChanged;
            canMove.Changed();
            UpdatePistonPosition();
        }

        public void CanMoveChanged(bool value)
        {
            statusDot.enabled = value;
        }

        protected override void HardResetProp()
        {
            canMove.ResetValue();
            // State is reset before repositioning so the head moves to the reset height.
            currentState.ResetValue();
            UpdatePistonPosition();
            currentDelay.ResetValue();
            skipFirstDelay.ResetValue();
            base.HardResetProp();
        }

        protected override void SoftResetProp()
        {
            // Soft reset leaves canMove untouched and also clears physics forces.
            currentState.ResetValue();
            UpdatePistonPosition();
            currentDelay.ResetValue();
            skipFirstDelay.ResetValue();
            myDynamicObject.ClearForces();
        }

        public override void FunctionSet(Prop callerEntity, bool value)
        {
            if (callerEntity.info.type == EntityType.Button)
            {
                // A button can only start motion, because a stroke stops itself in
                // UpdatePistonButton. Other callers switch motion on or off directly.
                if (value && !canMove.Value)
                    canMove.Value = true;
            }
            else
            {
                canMove.Value = value;
            }
        }

        public override void OnDestroyProp()
        {
            base.OnDestroyProp();
        }
    }
}
