/*
 * When an object tagged FPC enters the trigger, the area code differs and exists, and status is
 * unloaded, this loads that area by code. It then waits for the LevelImproved named levelToLoad to
 * appear and loads it if unloaded. Finally it opens the failsafe door and removes its blocking
 * collider. status moves from unloaded to loading to loaded, so the sequence runs at most once per
 * component. The door starts open only when the current area is 184.
 */
using UnityEngine;
using System.Collections;

namespace AlriVex {
    public class Stairwell_Sequence : MonoBehaviour {
		
		public int code;
		public string levelToLoad;
		public SequenceObject failsafeDoor;
		public GameObject failsafeDoor_Collider;
		public ContentScene.Status status;
		private float inTransitDuration = 1;
		
		public void Start () {
			if (ContentManager.CurrentCode == 184) {
				failsafeDoor.SetSim ("Opened");
				failsafeDoor_Collider.SetActive (false);
			} else {
				failsafeDoor.SetSim ("Closed");
				failsafeDoor_Collider.SetActive (true);
			}
		}
		
		public void OnTriggerEnter (Collider other) {
			if (other.tag == "FPC") {
				if (ContentManager.CurrentCode != code && ContentManager.CodeExists (code) && status == ContentScene.Status.unloaded) {
					StartCoroutine (Load ());
					status = ContentScene.Status.loading;
				}
			}
		}
		
		IEnumerator Load () {
			
			yield return ContentManager.instance.LoadWithCode (code, true);
			
			LevelImproved level = LevelImproved.GetLevel (levelToLoad);
			// Polls every frame, because the level object may register only after the area load
			// has finished.
			while (level == null) {
				level = LevelImproved.GetLevel (levelToLoad);
				yield return null;
			}
			if (level.status == LevelImproved.Status.unloaded) {
				level.Load (true, false);
			}
			ContentManager_Audio.SetEvent ("FailsafeDoor", true);
			while (!failsafeDoor.StepSim ("Opened")) {
				yield return null;
			}
			failsafeDoor_Collider.SetActive (false);
			status = ContentScene.Status.loaded;
		}
	}
}
