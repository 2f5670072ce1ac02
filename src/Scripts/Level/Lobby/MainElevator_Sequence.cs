/*
 * Drives an elevator with a three-digit code dial. Function ignores calls whose values[0] is 0. A
 * values[1] of 1, 2 or 3 advances one digit and refreshes the dial text. A values[1] of 0 submits
 * the code, and only 444 or 399 can start a ride. Load closes the doors, runs audio, shake and
 * light effects, waits for ContentManager to load the area, then opens doors according to the
 * destination. The loading flag and currentCode together stop a second ride starting until the
 * first has finished.
 */
using UnityEngine;
using System.Collections;

namespace AlriVex {
	public class MainElevator_Sequence : WorldSequence {
		public Light transitionLight;
		public SequenceObject transitionLightSequence;
		public TextMesh floorDisplay;
		public Clipboard clipboard;
		public TextMesh codeReference;
		
		public int codeOne;
		public int codeTen;
		public int codeHund;
		
		/// <summary>
		/// Composes the dial digits, e.g. hundreds 3, tens 9, ones 9 gives 399.
		/// </summary>
		private int Code {
			get {return codeOne + (codeTen * 10) + (codeHund * 100);}
		}
		
		public TextMesh codeMesh;
		/// <summary>
		/// The area the elevator is at; read from ContentManager in Start and updated only at the
		/// very end of Load.
		/// </summary>
		public int currentCode;
		
		public SequenceObject backdoor_T;
		public SequenceObject backdoor_B;
		public SequenceObject frontdoor_T;
		public SequenceObject frontdoor_B;
		public SequenceObject floorDisplayArrow;
		public SequenceObject cameraShakeUp;
		public SequenceObject cameraShakeDown;
		WaitForSeconds pause;
		public bool loading;
		
		public void Start () {
			pause = new WaitForSeconds (1);
			currentCode = ContentManager.CurrentCode;
			//when first entering the level set which elevator door to open
			if (ContentManager.CurrentCode == 444) {
				
				// Arriving at 444 or 399 leaves the back doors open and the front closed; any
				// other code starts with the front open and the back closed.
				backdoor_T.SetSim ("Opened");
				backdoor_B.SetSim ("Opened");
				
				frontdoor_T.SetSim ("Closed");
				frontdoor_B.SetSim ("Closed");
				
			} else if (ContentManager.CurrentCode == 399) {
				
				backdoor_T.SetSim ("Opened");
				backdoor_B.SetSim ("Opened");
				
				frontdoor_T.SetSim ("Closed");
				frontdoor_B.SetSim ("Closed");
				
			} else {
				
				backdoor_T.SetSim ("Closed");
				backdoor_B.SetSim ("Closed");
				
				frontdoor_T.SetSim ("Opened");
				frontdoor_B.SetSim ("Opened");
			}
		}
		
		public void OnTriggerEnter (Collider other) {
			if (other.tag == "MainCamera") {
				// When the player's camera enters, refreshes the clipboard with the current area
				// code and whether that area's gameboy is completed.
				clipboard.UpdateClipboard (ContentManager.CurrentCode, Gameboy.IsAreaGameboyCompleted (), false);
			}
		}
		
		/// <summary>
		/// What happens when the level is interacted with
		/// </summary>
		/// <param name="id">ID.</param>
		/// <param name="values">Values.0 if the type of interaction. 1 is code read. 2 is code press button. 3 is code enter button</param>
		public override void Function (int id, params int[] values) {
			// values needs at least two elements, or indexing throws IndexOutOfRangeException.
			int value_0 = values [0];
			int value_1 = values [1];
			//In case something interacts with the level, but doesn't tell anything, what should happen
			if (value_0 == 0) {
				return;
			}

			if (value_1 == 0) {
				if (Code == 444 || Code == 399) {
					// Rejects the area the elevator is already at; while currentCode is 444, no
					// code passes this check.
					if (currentCode != Code && currentCode != 444) {
						if (ContentManager.CodeExists (Code) && !loading) {
							StartCoroutine (Load (Code));
							// The digits reset once the ride starts, and because value_1 is 0 no
							// increment below runs, so the dial is rewritten as "000".
							codeOne = 0;
							codeTen = 0;
							codeHund = 0;
							loading = true;
						}
					}
				}
			}
			
			if(value_1  == 1){
				codeOne +=1;
				// Each digit wraps from 9 back to 0, keeping Code within 0 to 999.
				if (codeOne > 9) {
					codeOne = 0;
				}
			} else if (value_1 == 2) {
				codeTen +=1;
				if (codeTen > 9) {
					codeTen = 0;
				}
			} else if (value_1 == 3) {
				codeHund += 1;
				if (codeHund > 9) {
					codeHund = 0;
				}
			}
			
			// Each digit is a single character, so the text is always three characters, e.g.
			// "399".
			codeMesh.text = string.Format("{0}{1}{2}", codeHund, codeTen, codeOne);
		}
		
		/// <summary>
		/// Where the level is loaded and the sequence takes place
		/// </summary>
		/// <returns>The load.</returns>
		IEnumerator Load (int code) {
			ContentManager_Audio.SetEvent ("Elevator_Door", true);
			
			// The non-short-circuit | calls StepSim on all four doors every frame so they close
			// together; || would stop stepping the later doors while an earlier one was still
			// moving.
			while (!frontdoor_T.StepSim ("Closed") | !frontdoor_B.StepSim ("Closed") | !backdoor_T.StepSim ("Closed") | !backdoor_B.StepSim ("Closed")) {
				yield return null;
			}
			
			// The bus stays muted for the ride and is unmuted at the destination before the doors
			// open.
			ContentManager_Audio.MuteBus (true);
			ContentManager_Audio.SetEvent ("Elevator_Start", true);
			ContentManager_Audio.SetEvent ("Elevator_Loop", true);
			
			floorDisplayArrow.Play (true);
			cameraShakeUp.Play (true);
			CameraFollow.SetShake (2, 0.5f);
			CameraFollow.Shake (true);

			yield return pause;

			transitionLight.enabled = true;
			transitionLightSequence.Play (true);

			yield return pause;
			
			// The coroutine waits on whatever LoadWithCode returns before the transition light is
			// faded back out.
			yield return ContentManager.instance.LoadWithCode (code, true);

			transitionLightSequence.Play (false);

			// StepSim is polled each frame until the transition light sequence reports it has
			// reached "end".
			while (!transitionLightSequence.StepSim ("end")) {
				yield return null;
			}
			transitionLight.enabled = false;

			yield return pause;
			
			floorDisplayArrow.Play (false);
			cameraShakeDown.Play (true);
			CameraFollow.Shake (false);
			
			ContentManager_Audio.SetEvent ("Elevator_Loop", false);
			ContentManager_Audio.SetEvent ("Elevator_End", true);
			
			yield return pause;
			yield return pause;
			
			ContentManager_Audio.SetEvent ("Elevator_Door", true);
			ContentManager_Audio.MuteBus (false);
			
			// At 444 the front doors are driven closed and the back ones open; other destinations
			// only open the back doors.
			if (code == 444) {
				while (!frontdoor_T.StepSim ("Closed") | !frontdoor_B.StepSim ("Closed") | !backdoor_T.StepSim ("Opened") | !backdoor_B.StepSim ("Opened")) {
					yield return null;
				}
			} else {
				while (!backdoor_T.StepSim ("Opened") | !backdoor_B.StepSim ("Opened")) {
					yield return null;
				}
			}
			
			
			// loading is cleared last, so Function refuses new rides until the doors have finished
			// moving.
			currentCode = code;
			loading = false;
		}
	}
}
