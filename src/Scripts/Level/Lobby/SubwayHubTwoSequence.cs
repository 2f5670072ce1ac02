/*
 * Any call starts the pull-up timeline and sets the loop timeline's wrap mode to Hold, so it stops
 * on its final frame.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace AlriVex {
    public class SubwayHubTwoSequence : WorldSequence {
		
		public PlayableDirector trainLoop;
		public PlayableDirector trainPullup;

		public override void Function(int id, params int[] values) {
			trainPullup.Play();
			trainLoop.extrapolationMode = DirectorWrapMode.Hold;
		}
	}
}
