/*
 * Polls a savable entity and, the first time it reports Completed, sends a parameter event with
 * value 1 under eventName. It then disables itself so Update stops polling. Initialize fills in
 * the name from the GameObject and checks at once, so an entity that is already complete fires
 * without waiting a frame.
 */
using UnityEngine;

namespace AlriVex
{
    public class SendParameterEvents : MonoBehaviour
    {
        public IEntitySimple savable;
        [Tooltip("Leave blank to use gameobject name")]
        public string eventName;
        [ReadOnly]
        public bool hasSentCompletedStatus;

        public void Initialize()
        {
            Debug.Log("Initialize send audio event");
            if (string.IsNullOrEmpty(eventName))
            {
                eventName = this.name;
            }
            CheckForCompletion();
        }

        public string EventName
        {
            get
            {
                if (string.IsNullOrEmpty(eventName))
                    return name;
                else
                    return eventName;
            }
        }

        void Update()
        {
            CheckForCompletion();
        }

        void CheckForCompletion()
        {
            if (!savable)
            {
                Debug.LogWarning("No Savable assigned: " + name);
                return;
            }
            if (!hasSentCompletedStatus && savable.Completed)
            {
                ContentManager_Audio.SetParameterEvent(eventName, 1);
                // Guards against sending again if the component is re-enabled after completion.
                hasSentCompletedStatus = true;                       
                this.enabled = false;
            }
        }
    }
}
