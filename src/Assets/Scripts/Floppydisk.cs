/*
 * An interactable floppy disk. It gives its own position as the interaction point, never reports
 * itself as interacting, and does nothing when interacted with.
 */
using AlriVex;
using UnityEngine;
using UnityEngine.Playables;
using System.Collections.Generic; 

namespace AlriVex {
    public class Floppydisk : FirstPersonController_Brain.I3DInteractable
	{
        [ReadOnly]
        public bool inView;
        public List<MeshRenderer> meshRenderer;

        public override bool IsInteracting
        {
            get { return false; }
        }

        public override Vector3 InteractPosition
        {
            get
            {
                return transform.position;
            }
        }

        public override void Interact(Transform t)
        {
        }

        
   		
	}
}
