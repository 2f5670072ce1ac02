using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

namespace AlriVex {
	/// <summary>
	/// This class handles
	///  - Starting animation
	///  - Sending load to level
	/// </summary>

	public class SplashScreen : WorldSequence {
		/// <summary>
		/// The name of the scene that should load after the animation is complete
		/// </summary>
		public string sceneToLoad;
		/// <summary>
		/// The animation of the screens components
		/// </summary>
		public Animator animator;
		public Transform backdrop;
		/// <summary>
		/// This works in conjunction with the Animator and it is used to detect the end of the Animation
		/// </summary>
		public SplashScreenAnimBehaviour animationBehaviour;

			
		public void Start () {
			//grab the reference off the animator for the end of it to turn off the UI of the splash screen
			animationBehaviour = animator.GetBehaviour<SplashScreenAnimBehaviour>();
			animationBehaviour.splashScreen = this;
		}

		public void FinalStateExited() {
			animator.gameObject.SetActive (false);
			backdrop.position += Vector3.forward;
		}

		public override void Function(int id, params int[] values) {
			StartCoroutine (LoadStartingScene ());
		}


		IEnumerator LoadStartingScene() {
			Debug.LogWarning ("!!! this needs looked at");

			yield return new WaitForSeconds(3);

			AsyncOperation ap = SceneManager.LoadSceneAsync(sceneToLoad, LoadSceneMode.Additive);
			while (!ap.isDone) {
				yield return null;
			}
			InitializeGameManager initGM = null;
			Scene mainScene = SceneManager.GetSceneByName(sceneToLoad);
			GameObject[] rootObjects = mainScene.GetRootGameObjects();
			if (rootObjects.Length > 1){
				Debug.LogWarning("There should only be one root gameobject in an \"Initializer scene\"");
			}
			//check each root object to see if it contains the Initialize game program
			for (int i = 0; i < rootObjects.Length; i++){
				initGM = rootObjects[i].GetComponent<InitializeGameManager>();
				if (initGM){
					break;
				}
			}
			if (initGM == null){
				Debug.LogError("There is no \"InitializeGameManager\" in the scene that is being loaded!");
			}

			SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneToLoad));
			animator.SetBool("finished", true);
		}
	}
}
