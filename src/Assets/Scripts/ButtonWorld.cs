/*
 * A world button that the player interacts with through the first-person controller. Each press
 * may call its WorldSequence with worldSequenceValue as the id. It also plays each listed sequence
 * and deactivates each listed object. With runOnce set, only the first press has any effect.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using AlriVex;
using System.Collections.Generic;

namespace AlriVex
{
    [RequireComponent(typeof(BoxCollider))]
    public class ButtonWorld : FirstPersonController_Brain.I3DInteractable
    {
        public WorldSequence worldSequence;
        public int worldSequenceValue;
        public bool runOnce;
        [ReadOnly]
        public bool hasRan;
        public List<SequenceObject> sequenceObjects;
        public List<GameObject> disableObjects;
        Collider interactionCollider;

        public void Awake()
        {
            interactionCollider = GetComponent<BoxCollider>();
        }

        /// <summary>
        /// Only the interaction collider is toggled. The GameObject itself stays active.
        /// </summary>
        public void SetActive(bool value)
        {
            interactionCollider.enabled = value;
        }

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
            // hasRan is set at the end of every press, so with runOnce set each later press
            // returns here.
            if ( this.runOnce && this.hasRan )
                return;

            if ( this.worldSequence )
            {
                this.worldSequence.Function( this.worldSequenceValue, 0 ); 
            }

            for (int s = 0; s < sequenceObjects.Count; s++)
            {
                // An idle sequence is passed true and one that is already playing is passed false.
                sequenceObjects[s].Play( !sequenceObjects[s].isPlaying ); 
            }

            for (int o = 0; o < disableObjects.Count; o++)
            {
                disableObjects[o].SetActive( false );
            }

            this.hasRan = true; 
        }
    }
}
