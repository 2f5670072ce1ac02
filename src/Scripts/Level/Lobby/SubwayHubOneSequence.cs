/*
 * Counts distinct caller ids. Each new id turns the next light red, and the animation plays once
 * when every light is lit. Repeated ids, and calls after all lights are lit, change nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace AlriVex {
    public class SubwayHubOneSequence : WorldSequence {

        public Animation anim;
        public int count;
        public List<int> usedIDs = new List<int>();
        public MeshRenderer[] lights;
        public SignGroup sg;
		
		public override void Function (int id, params int[] values){
			if (!usedIDs.Contains (id)) {
				if (count <= lights.Length-1) {
					Debug.Log ("Sequence!");
					lights [count].material.color = Color.red;
					usedIDs.Add (id);
					count++;
					if (count == lights.Length) {
						anim.Play ();
					}
				}
			}
		}
	}
}
