/*
 * Lets code subscribe to, unsubscribe from and fire parameterless events keyed by the Events enum,
 * through static methods backed by one EventManager in the scene. The instance property finds that
 * component on first use and creates its dictionary. StartListening creates a UnityEvent per key
 * on demand, and TriggerEvent invokes every listener added for that key.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace AlriVex
{
    public class EventManager : MonoBehaviour
    {

        private Dictionary<Events, UnityEvent> eventDictionary;

        private static EventManager eventManager;

        public static EventManager instance
        {
            get
            {
                // Unity objects compare false once destroyed, so a destroyed manager also triggers
                // a new scene search.
                if (!eventManager)
                {
                    eventManager = FindObjectOfType(typeof(EventManager)) as EventManager;

                    if (!eventManager)
                    {
                        Debug.LogError("There needs to be one active EventManger script on a GameObject in your scene.");
                    }
                    else
                    {
                        eventManager.Init();
                    }
                }

                return eventManager;
            }
        }

        void Init()
        {
            // The null check keeps any listeners already registered if Init runs again.
            if (eventDictionary == null)
            {
                eventDictionary = new Dictionary<Events, UnityEvent>();
            }
        }

        public static void StartListening(Events eventName, UnityAction listener)
        {
            UnityEvent thisEvent = null;
            if (instance.eventDictionary.TryGetValue(eventName, out thisEvent))
            {
                thisEvent.AddListener(listener);
            }
            else
            {
                thisEvent = new UnityEvent();
                thisEvent.AddListener(listener);
                instance.eventDictionary.Add(eventName, thisEvent);
            }
        }

        public static void StopListening(Events eventName, UnityAction listener)
        {
            // Checks the cached field instead of instance, so unsubscribing never starts a scene
            // search or logs an error.
            if (eventManager == null) return;
            UnityEvent thisEvent = null;
            if (instance.eventDictionary.TryGetValue(eventName, out thisEvent))
            {
                thisEvent.RemoveListener(listener);
            }
        }

        public static void TriggerEvent(Events eventName)
        {
            UnityEvent thisEvent = null;
            // Firing a key that no one listens to does nothing.
            if (instance.eventDictionary.TryGetValue(eventName, out thisEvent))
            {
                thisEvent.Invoke();
            }
        }
    }
}
