/*
 * Controls a rooftop crane that moves between two positions and decides which floors and barriers
 * have power. Function only acts when values[1] is 0, and it sets cranePower from values[0].
 * Update reacts to that flag: when power is on and the crane is not moving, it flips the saved
 * completion, plays a rotation, and cuts all power while the crane is moving. Each frame it then
 * shows the arrow and dash LEDs until craneSequence reaches the target position. When
 * ContentManager reports area 399, the position is restored from the savable's completion.
 */
using UnityEngine;

namespace AlriVex {
	public class RooftopControlBox : WorldSequence {
		public SequenceObject craneSequence;
		public SequenceObject craneRotateForward;
		public SequenceObject craneRotateBack;
		public SequenceObjectSavable craneSavable;
		public SequenceObject arrowToPosition1;
		public SequenceObject arrowToPosition2;
		public SequenceObject dashLEDs;
		
		public enum CraneState {
			position1,
			moving,
			position2,
			none
		}
		
		public WireWorld floor1;
		public WireWorld floor2;
		public WireWorld gameboyBarrier;
		public WireWorld exitBarrier;
		public GameObject floor1LEDs;
		public GameObject floor2LEDs;
		public GameObject gameboyLED;
		public bool cranePower;

		/// <summary>
		/// The crane's current state; craneTarget is the destination during a move and none when
		/// idle.
		/// </summary>
		public CraneState cranePosition;
		public CraneState craneTarget;

		/// <summary>
		/// Unsubscribing in OnDisable keeps a disabled or destroyed box from receiving area-change
		/// callbacks.
		/// </summary>
		void OnEnable () {
			ContentManager.OnAreaChanged += ContentManager_AreaChanged;
		}

		void OnDisable () {
			ContentManager.OnAreaChanged -= ContentManager_AreaChanged;
		}

		void ContentManager_AreaChanged (int code) {
			if (code == 399) {
				// A completed savable means the crane was left at position2.
				cranePosition = craneSavable.Completed ? CraneState.position2 : CraneState.position1;
				UpdateFloorPower();
			}
		}
		
		public override void Function(int id, params int[] values) {
			int value0 = values [0];
			int value1 = values [1];
			
			if (value1 == 0) {
				// Any value0 other than 1 turns the crane power off.
				cranePower = value0 == 1 ? true : false;
			}
			
		}
		
		/// <summary>
		/// Moving cuts every barrier, floor and LED, and none matches no branch, so the outputs are
		/// left as they were.
		/// </summary>
		public void UpdateFloorPower() {
			if (cranePosition == CraneState.position1) {
				
				gameboyBarrier.EnablePower();
				exitBarrier.EnablePower();
				
				floor1.EnablePower();
				floor2.DisablePower();
				
				floor1LEDs.SetActive(true);
				floor2LEDs.SetActive(false);
				gameboyLED.SetActive(true);
				
			} else if (cranePosition == CraneState.position2) {
				
				gameboyBarrier.EnablePower();
				exitBarrier.EnablePower();
				
				floor1.DisablePower();
				floor2.EnablePower();
				
				floor1LEDs.SetActive(false);
				floor2LEDs.SetActive(true);
				gameboyLED.SetActive(true);
				
			} else if (cranePosition == CraneState.moving) {
				
				gameboyBarrier.DisablePower();
				exitBarrier.DisablePower();
				
				floor1.DisablePower();
				floor2.DisablePower();
				
				floor1LEDs.SetActive(false);
				floor2LEDs.SetActive(false);
				gameboyLED.SetActive(false);
				
			}
		}
		
		// Update is called once per frame
		public void Update () {
			// cranePower stays true after a move, so once the crane arrives and leaves the moving
			// state, this starts the next move back; the crane keeps shuttling while power is on.
			if (cranePower == true && cranePosition != CraneState.moving) {
				ContentManager_Audio.SetEvent ("CraneMotor", true); 
				craneTarget = cranePosition == CraneState.position1 ? CraneState.position2 : CraneState.position1;
				cranePosition = CraneState.moving;
				
				// Flips the saved completion at the start of a move, so the savable already names
				// the destination position.
				craneSavable.SetCompleted(!craneSavable.Completed,false);
				
				if (craneTarget == CraneState.position2) {
					craneRotateForward.Play (true);
				} else if (craneTarget == CraneState.position1) {
					craneRotateBack.Play (true);
				}
				
				UpdateFloorPower();
			}
			
			if (craneTarget == CraneState.position1) {
				// The IsPlaying check starts the arrow and LEDs once per move rather than
				// restarting them every frame.
				if (!arrowToPosition1.IsPlaying()) {
					arrowToPosition1.gameObject.SetActive(true);
					arrowToPosition1.Play (true);
					
					// The two branches give dashLEDs opposite stepMultiplier signs, so the LED
					// pattern runs one way toward position1 and the other way toward position2.
					dashLEDs.stepMultiplier = -1;
					dashLEDs.gameObject.SetActive(true);
					dashLEDs.Play(true);
				}
				// Arrival needs both craneSequence reaching "Position1" and the back rotation
				// having finished playing.
				if (craneSequence.StepSim ("Position1") && !craneRotateBack.IsPlaying ()) {
					arrowToPosition1.gameObject.SetActive(false);
					arrowToPosition1.Play (false);
					dashLEDs.gameObject.SetActive(false);
					dashLEDs.Play(false);
					
					craneTarget = CraneState.none;
					cranePosition = CraneState.position1;
					// With power still on, the floors are left unpowered, because the next Update
					// begins another move anyway.
					if (cranePower == false) {
						UpdateFloorPower();
					}
				}
			} else if (craneTarget == CraneState.position2) {
				if (!arrowToPosition2.IsPlaying()) {
					arrowToPosition2.gameObject.SetActive(true);
					arrowToPosition2.Play (true);
					
					dashLEDs.stepMultiplier = 1;
					dashLEDs.gameObject.SetActive(true);
					dashLEDs.Play(true);
				}
				if (craneSequence.StepSim ("Position2") && !craneRotateForward.IsPlaying ()) {
					arrowToPosition2.gameObject.SetActive(false);
					arrowToPosition2.Play (false);
					dashLEDs.gameObject.SetActive(false);
					dashLEDs.Play(false);
					craneTarget = CraneState.none;
					cranePosition = CraneState.position2;
					if (cranePower == false) {
						UpdateFloorPower ();
					}
				}
			}
		}
	}
}
