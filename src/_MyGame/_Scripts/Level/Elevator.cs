/*
 * A moving platform whose position is a fractional index into landingSpots: currentState 2.5 means
 * halfway between spot 2 and spot 3, and targetIndex is the spot it travels toward. Each sim tick,
 * while activated, enabled and not at its target, MoveElevator advances currentState by a step
 * sized from the spot distance and moveSpeed. UpdateElevatorPosition then eases between the two
 * spot heights with animCurve and translates the dynamic object by what remains. Targets come from
 * vertical input while the player stands on it, or from linked buttons, and a linked lever toggles
 * movement.
 */
using UnityEngine;

namespace AlriVex
{
	public class Elevator : Actionable
	{
		public Transform craddle;
		public float moveSpeed = 4f;
		private bool moveElevator = true;
		public GameObject bottomCollider;
		public GameObject topCollider;
		[SaveField(11, "Z")]
		public PropertyList<int> landingSpots;
		[SaveField(12, "S")]
		public Property<int> targetIndex;
		[SaveField(13, "CS")]
		public Property<float> currentState;
		public SpriteRenderer statusDot;
		public SpriteRenderer[] landingZones;
		public Transform[] connectionPoints;
		public SpriteRenderer[] lines;
		public AnimationCurve animCurve;
		private float prevDelta;
		private float step;
		private bool valuesLandingSpotMenu;
		private Vector2 valuesScrollView;

		public override bool CanSaveMidGame()
		{
			return true;
		}

		public override bool Changed()
		{
			return currentState.IsDifferent;
		}

		public bool AtTarget
		{
			get
			{
				// Compares an int with a float, so this holds only once currentState sits exactly
				// on the target spot, which MoveElevator ensures by snapping on the final step.
				return targetIndex.Value == currentState.Value;
			}
		}

		public override void Init()
		{
			base.Init();
			targetIndex = new Property<int>(0);
			currentState = new Property<float>(0f);
			// The default layout has two spots, at heights 0 and 5.
			landingSpots = new PropertyList<int>
			{
				0,
				5
			};
		}

		public override void Activate(bool activate)
		{
			base.Activate(activate);
			myDynamicObject.interpolate = activate;
		}

		public override void UpdateSim()
		{
			float delta = 0f;
			if (isActivated && moveElevator && !AtTarget)
			{
				MoveElevator();
				delta = UpdateElevatorPosition();
			}
			if (isActivated)
			{
				// prevDelta only changes while activated, so sounds fire on edges only: start when
				// movement begins, end on the first tick after it stops.
				if (prevDelta == 0f && delta != 0f)
				{
					ContentManager_Audio.SetEvent("ElevatorProp_Start", true);
				}
				else if (prevDelta != 0f && delta == 0f)
				{
					ContentManager_Audio.SetEvent("ElevatorProp_End", true);
				}
				prevDelta = delta;
			}
		}

		public override void UpdateInput()
		{
			if (InputManager.GetButtonDown("Move Vertical") || InputManager.GetNegativeButtonDown("Move Vertical"))
			{
				MoveElevatorbyUserInput();
			}
		}

		private void MoveElevatorbyUserInput()
		{
			if (!isActivated || !moveElevator)
			{
				return;
			}
			if (PlayerMotorBest.FeetTouching_Both(bottomCollider.gameObject.GetInstanceID()))
			{
				// The check uses currentState, not targetIndex. Up is accepted only if a spot
				// exists above the current position: with two spots, currentState 0 allows it and
				// 1 does not. The clamp keeps targetIndex inside the list.
				if (InputManager.GetButton("Move Vertical") && currentState.Value + 1f <= landingSpots.Count - 1)
				{
					targetIndex.Value++;
					targetIndex.Value = Mathf.Clamp(targetIndex.Value, 0, landingSpots.Count - 1);
				}
				else if (InputManager.GetNegativeButton("Move Vertical") && currentState.Value - 1f >= 0f)
				{
					targetIndex.Value--;
					targetIndex.Value = Mathf.Clamp(targetIndex.Value, 0, landingSpots.Count - 1);
				}
			}
		}

		public void MoveTo(int targetLandingSpot)
		{
			// Ignored while a lever has disabled movement, or when the truncated current position
			// already equals the requested spot.
			if (moveElevator && targetLandingSpot != (int)currentState.Value)
			{
				targetIndex.Value = targetLandingSpot;
			}
		}

		private void MoveElevator()
		{
			float toTarget = targetIndex.Value - currentState.Value;
			int spotDistance = 0;
			// Moving up, the leg runs from the spot at or below currentState to the next one.
			// Moving down, it runs from the spot at or above to the previous one.
			if (Mathf.Sign(toTarget) == 1f)
			{
				int fromIndex = Mathf.FloorToInt(currentState.Value);
				int toIndex = fromIndex + 1;
				spotDistance = landingSpots[toIndex] - landingSpots[fromIndex];
			}
			else
			{
				int fromIndex = Mathf.CeilToInt(currentState.Value);
				int toIndex = fromIndex - 1;
				spotDistance = landingSpots[toIndex] - landingSpots[fromIndex];
			}
			// Example: spots 0 and 5 with moveSpeed 4 give a duration of 1.25 and a step of 1/125
			// = 0.008, so a leg takes 125 ticks.
			float duration = Mathf.Abs(spotDistance) / moveSpeed;
			step = 1f / (100f * duration);
			step *= Mathf.Sign(toTarget);
			// Snaps onto the target instead of overshooting it in either direction.
			if ((Mathf.Sign(toTarget) == 1f && currentState.Value + step >= targetIndex.Value) || (Mathf.Sign(toTarget) == -1f && currentState.Value + step <= targetIndex.Value))
			{
				currentState.Value = targetIndex.Value;
				UpdateElevatorPosition();
			}
			else
			{
				currentState.Value += step;
			}
		}

		public float UpdateElevatorPosition()
		{
			int fromHeight;
			int toHeight;
			float t;
			// Clamped so the spot lookups below stay within the list.
			currentState.Value = Mathf.Clamp(currentState.Value, 0f, landingSpots.Count - 1);
			int index = Mathf.FloorToInt(currentState.Value);
			t = currentState.Value - index;
			// At the top spot there is no next spot, so the last leg is used with t forced to 1.
			// With spots 0 and 5 and currentState 1, the height is 5.
			if (currentState.Value >= landingSpots.Count - 1)
			{
				fromHeight = landingSpots[index-1];
				toHeight = landingSpots[index];
				t = 1f;
			}
			else
			{
				fromHeight = landingSpots[index];
				toHeight = landingSpots[index + 1];
			}
			t = animCurve.Evaluate(t);
			// delta is the distance still needed from the cradle's local height to the eased
			// height. A nonzero value marks the prop dirty and moves it along its local up axis.
			float delta = Mathf.Lerp(fromHeight, toHeight, t) - craddle.localPosition.y;
			if (delta != 0f)
			{
				dirtyTime = 1f;
				myDynamicObject.Translate(myDynamicObject.transform.TransformDirection(new Vector3(0f, delta, 0f)));
			}
			return delta;
		}

		public override void EntityStart()
		{
			base.EntityStart();
			UpdateElevatorPosition();
			UpdateVisuals();
		}

		public override void EntityAfterStart()
		{
			base.EntityAfterStart();
			SignGroup signGroup = levelImproved.GetSignGroup(info.parent.Value);
			for (int i = 0; i < connectionPoints.Length; i++)
			{
				signGroup.Use3DProp(connectionPoints[i].transform, false);
			}
		}

		public void UpdateVisuals()
		{
			for (int i = 0; i < landingZones.Length; i++)
			{
				landingZones[i].enabled = false;
			}
			for (int j = 0; j < lines.Length; j++)
			{
				lines[j].enabled = false;
			}
			// Expects landingZones and connectionPoints to have at least as many entries as
			// landingSpots. Each zone sits 1.5 above its spot, and each line starts 0.3 above the
			// previous zone and is 0.6 shorter than the gap, e.g. spots 0 and 5 give a line of
			// 4.4.
			for (int k = 0; k < landingSpots.Count; k++)
			{
				landingZones[k].enabled = true;
				landingZones[k].transform.localPosition = new Vector3(landingZones[k].transform.localPosition.x, landingSpots[k] + 1.5f, 0f);
				connectionPoints[k].position = landingZones[k].transform.position;
				if (k != 0)
				{
					SpriteRenderer spriteRenderer = lines[k - 1];
					spriteRenderer.transform.position = landingZones[k - 1].transform.position + Vector3.up * 0.3f;
					spriteRenderer.transform.localScale = new Vector3(spriteRenderer.transform.localScale.x, (landingSpots[k] - landingSpots[k - 1]) - 0.6f);
					spriteRenderer.enabled = true;
				}
			}
		}

		public override void PrepSave()
		{
			base.PrepSave();
		}

		public override int InitLinkValues()
		{
			return 0;
		}

		public override Transform ConnectionPoint(int value)
		{
			return connectionPoints[value];
		}

		public override void FunctionSet(Prop callerEntity, bool state, int value)
		{
			if (callerEntity.info.type == EntityType.Lever)
			{
				// A lever toggles movement and the status dot. For a button, value is the landing
				// spot to move to, used only when state is true.
				moveElevator = state;
				statusDot.enabled = state;
			}
			else if (callerEntity.info.type == EntityType.Button)
			{
				if (state)
				{
					MoveTo(value);
				}
			}
			else
			{
				Debug.LogWarning("Function not supported by linked prop");
			}
		}

		protected override void HardResetProp()
		{
			targetIndex.ResetValue();
			currentState.ResetValue();
			UpdateElevatorPosition();
			base.HardResetProp();
		}

		protected override void SoftResetProp()
		{
			HardResetProp();
		}

		public override void OnDestroyProp()
		{
			base.OnDestroyProp();
			moveElevator = true;
			statusDot.enabled = true;
			targetIndex.ResetValue();
			currentState.ResetValue();
			UpdateElevatorPosition();
			// After destroy, a single spot at height 0 remains and every landing zone but the
			// first is hidden.
			landingSpots = new PropertyList<int> { 0 };
			for (int i = 1; i < landingZones.Length; i++)
			{
				landingZones[i].enabled = false;
			}
			SignGroup signGroup = levelImproved.GetSignGroup(info.parent.Value);
			for (int j = 0; j < connectionPoints.Length; j++)
			{
				signGroup.TakeBack3DProp(connectionPoints[j].gameObject, transform);
			}
		}
	}
}
