/*
 * While the main camera is inside this object's trigger and the game is in the chosen state, picks
 * which clip the world display shows. It shows linkClip when the level has no portal connections
 * and fClip otherwise. fClipPlaying remembers the current choice, so SetVideoClip is called only
 * when the choice changes, not every frame.
 */
using UnityEngine;
using UnityEngine.Video;

namespace AlriVex {
	public class LobbyTutorial : MonoBehaviour {

		[ReadOnly]
		public bool inReach;
		public bool fClipPlaying;

		public WorldDisplay display;
		public VideoClip fClip;
		public VideoClip linkClip;
		public GameState state;
		public LevelImproved level;

		// Update is called once per frame
		void Update () {
		    if (inReach) {
                GameState g = GameManager.GetGameState();
                if (g == state) {
                    if (level.GetPortalConnectionCount() == 0) {
                        if (fClipPlaying) {
                            display.SetVideoClip(linkClip);
                            fClipPlaying = false;
                        }
                    } else {
                        if (!fClipPlaying) {
                            display.SetVideoClip(fClip);
                            fClipPlaying = true;
                        }

                    }
                }
			}
		}

		public void OnTriggerEnter (Collider other) {
			if(other.CompareTag("MainCamera")){
				inReach = true;
			}
		}

		public void OnTriggerExit (Collider other) {
			if(other.CompareTag("MainCamera")){
				inReach = false;
			}
		}
	}
}
