/*
 * Calls TriggerEvents on the Detector on the same object. With useState, it fires on every frame
 * the game state equals state. With useKey, it fires on the frame key is pressed. Both can fire in
 * the same frame.
 */
using AlriVex;
using UnityEngine;

namespace AlriVex
{
    [RequireComponent(typeof(Detector))]
	public class EventListener : MonoBehaviour 
	{
        public bool useKey;
        public KeyCode key;

        public bool useState;
        public GameState state;

        void Update() 
        {
            if ( useState && GameManager.GetGameState() == state )
            {
                GetComponent<Detector>().TriggerEvents();
            }

            if ( useKey && Input.GetKeyDown( key ) )
            {
                GetComponent<Detector>().TriggerEvents();
            }
        }

	}

}
