/*
 * Animator state hook: each exit from its state calls the linked SplashScreen's FinalStateExited,
 * while entry only logs.
 */
using UnityEngine;

namespace AlriVex {
	public class SplashScreenAnimBehaviour : StateMachineBehaviour {

		public SplashScreen splashScreen;

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
			Debug.Log ("Enter");
		}
		
		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
			Debug.Log ("Exit");
			splashScreen.FinalStateExited ();
		}
	}
}
