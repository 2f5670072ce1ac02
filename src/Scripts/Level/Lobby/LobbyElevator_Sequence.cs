using UnityEngine;
using System.Collections;

namespace AlriVex {
	public class LobbyElevator_Sequence : WorldSequence {
		/// <summary>
		/// The code of the area that should load after its interacted with
		/// </summary>
		public int code;
		/// <summary>
		/// When is true it means that it is loading already
		/// </summary>
		public bool loading;
		/// <summary>
		/// Sequence
		/// </summary>
		public Light transitionLight;
		public SequenceObject transitionLightSequence;
		/// <summary>
		/// Sequence
		/// </summary>
		public TextMesh floorDisplay;
		public SequenceObject backdoor_T;
		public SequenceObject backdoor_B;
		public SequenceObject frontdoor_T;
		public SequenceObject frontdoor_B;
		public SequenceObject floorDisplayArrow;
		public SequenceObject cameraShakeUp;
		public SequenceObject cameraShakeDown;
		/// <summary>
		/// Time 1 second
		/// </summary>
		WaitForSeconds pause;

		public void Start () {
			pause = new WaitForSeconds (1);
			
			//when first entering the level set which elevator door to open
			if (ContentManager.CurrentCode == 129) {
				
				backdoor_T.SetSim ("Closed");
				backdoor_B.SetSim ("Closed");
				
				frontdoor_T.SetSim ("Closed");
				frontdoor_B.SetSim ("Closed");
				
			} else if (ContentManager.CurrentCode == 111) {
				
				backdoor_T.SetSim ("Opened");
				backdoor_B.SetSim ("Opened");
				
				frontdoor_T.SetSim ("Closed");
				frontdoor_B.SetSim ("Closed");
				
			}
		}
		
		/// <summary>
		/// What happens when the level is interacted with
		/// </summary>
		/// <param name="id">ID.</param>
		/// <param name="values">Values.0 if the type of interaction. 1 is code read. 2 is code press button. 3 is code enter button</param>
		public override void Function (int id, params int[] values) {
			int value_0 = values [0];
			//In case something interacts with the level, but doesn't tell anything, what should happen
			if (value_0 == 0) {
				return;
			}
			
			//load the selected level
			if (ContentManager.CurrentCode != code && ContentManager.CodeExists (code) && !loading) {
				loading = true;
				StartCoroutine (Load ());
			}
		}
		
		/// <summary>
		/// Where the level is loaded and the sequence takes place
		/// </summary>
		/// <returns>The load.</returns>
		IEnumerator Load () {
			ContentManager_Audio.SetEvent ("Elevator_Door", true);
			
			while (!frontdoor_T.StepSim ("Closed") | !frontdoor_B.StepSim ("Closed") | !backdoor_T.StepSim ("Closed") | !backdoor_B.StepSim ("Closed")) {
				yield return null;
			}
			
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
			
			yield return ContentManager.instance.LoadWithCode (code, true);

			transitionLightSequence.Play (false);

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

			while (!backdoor_T.StepSim ("Opened") | !backdoor_B.StepSim ("Opened")) {
				yield return null;
			}
			
			loading = false;
		}
	}
}
