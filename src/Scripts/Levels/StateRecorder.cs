/*
 * While enabled with recordState set, registers an empty EventCallback with Detector; disabling
 * always unregisters it.
 */
using UnityEngine;

namespace AlriVex
{
	public class StateRecorder : MonoBehaviour 
	{
		public bool recordState;

		private void OnEnable()
		{
			if(recordState)
			Detector.AddEventFiredCallback(EventCallback);	
		}
		private void OnDisable()
		{
			Detector.RemoveEventFiredCallback(EventCallback);
		}
		public void EventCallback(string eventName)
		{
		}
	}
}
