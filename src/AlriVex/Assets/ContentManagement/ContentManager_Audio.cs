/*
 * Keeps one scene-wide set of audio groups in step with the current content area and offers static
 * entry points for querying and driving their events. Awake stores the component in a static
 * instance, initializes every group and switches each one off. After that, area changes from
 * ContentManager, or a prep call, switch on the groups whose code matches. Most of the static
 * calls work only through groups whose GameObject is active in the hierarchy, and several of them
 * return quietly when no instance exists.
 */
using UnityEngine;
using System.Collections.Generic;

namespace AlriVex
{
    public class ContentManager_Audio : MonoBehaviour
    {

        public ContentAudioGroup[] audioGroups;
        /// <summary>
        /// Components whose Mute is toggled together by MuteBus; this list is kept separately from
        /// audioGroups.
        /// </summary>
        public List<ReceiveAudioEvents> muteDuringLevelTransition;

        /// <summary>
        /// Set in Awake; if more than one of these components wakes, the static methods use
        /// whichever woke last.
        /// </summary>
        public static ContentManager_Audio instance;

        public bool initialized;

        // Use this for initialization
        public void Awake()
        {
            instance = this;

            Debug.Log("Disable and Initialize all audio groups");

            for (int i = 0; i < audioGroups.Length; i++)
            {
                // Each group is initialized before it is switched off; here SetActive gets false
                // as its second argument, while the area-change handlers pass true.
                audioGroups[i].InitializeGroup();
                audioGroups[i].SetActive(false, false);
            }
        }

        /// <summary>
        /// True when a group that is active in the hierarchy claims the code; false when there is
        /// no instance or no group matches.
        /// </summary>
        public static bool AudioAvailable(int code)
        {
            if (instance){
                for (int i = 0; i < instance.audioGroups.Length; i++)
                {
                    if (instance.audioGroups[i].gameObject.activeInHierarchy && instance.audioGroups[i].ContainsCode(code))
                    {
                        return true;
                    }
                }
            }
            
            return false;
        }

        /// <summary>
        /// The handler is subscribed only while the component is enabled, and OnDisable removes the
        /// same handler.
        /// </summary>
        public void OnEnable()
        {
            ContentManager.OnAreaChanged += OnAreaChanged;
        }

        public void OnDisable()
        {
            ContentManager.OnAreaChanged -= OnAreaChanged;
        }

        /// <summary>
        /// Only switches on the groups that claim the code and leaves every other group as it is,
        /// unlike OnAreaChanged.
        /// </summary>
        public void OnPrepArea(int code)
        {
            Debug.Log("Prep area: " + code);
            for (int i = 0; i < audioGroups.Length; i++)
            {
                if (audioGroups[i].ContainsCode(code))
                {
                    audioGroups[i].SetActive(true, true);
                }
            }
        }

        /// <summary>
        /// Runs in two passes: first every group claiming the code is switched on, then every group
        /// not claiming it is switched off, so the new area's audio is enabled before the rest is
        /// disabled. For area 3, a group holding 3 is activated and a group holding only 5 is
        /// deactivated.
        /// </summary>
        public void OnAreaChanged(int code)
        {
            for (int i = 0; i < audioGroups.Length; i++)
            {
                if (audioGroups[i].ContainsCode(code))
                {
                    audioGroups[i].SetActive(true, true);
                }
            }

            for (int i = 0; i < audioGroups.Length; i++)
            {
                if (!audioGroups[i].ContainsCode(code))
                {
                    audioGroups[i].SetActive(false, true);
                }
            }
        }

        public void MuteLevel(string name)
        {
        }

        public static void MuteBus(bool value)
        {
            for (int i = 0; i < instance.muteDuringLevelTransition.Count; i++)
            {
                instance.muteDuringLevelTransition[i].Mute(value);
            }
        }

        /// <summary>
        /// Passes the transform only to groups that are active in the hierarchy; inactive groups
        /// are skipped.
        /// </summary>
        public static void SetEventTransform(string name, Transform trans)
        {
            for (int i = 0; i < instance.audioGroups.Length; i++)
            {
                if (instance.audioGroups[i].gameObject.activeInHierarchy)
                {
                    instance.audioGroups[i].SetEventTransform(name, trans);
                }
            }
        }

        public static bool IsPlaying(string name)
        {
            if (!instance)
            {
                return false;
            }
            for (int i = 0; i < instance.audioGroups.Length; i++)
            {
                if (instance.audioGroups[i].gameObject.activeInHierarchy && instance.audioGroups[i].IsPlaying(name))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike SetEvent, this reaches every group whether or not it is active in the hierarchy,
        /// and the log line is written even when no instance exists.
        /// </summary>
        public static void SetParameterEvent(string eventName, int value)
        {
            Debug.Log("Audio trigger: " + eventName);
            if (!instance)
            {
                return;
            }

            for (int i = 0; i < instance.audioGroups.Length; i++)
            {
                instance.audioGroups[i].SetParameter(eventName, value);
            }
        }

        /// <summary>
        /// state defaults to true; only groups that are active in the hierarchy receive the event.
        /// </summary>
        public static void SetEvent(string name, bool state = true)
        {
            if (!instance)
            {
                return;
            }

            for (int i = 0; i < instance.audioGroups.Length; i++)
            {
                if (instance.audioGroups[i].gameObject.activeInHierarchy)
                {
                    instance.audioGroups[i].SetEvent(name, state);
                }
            }
        }
    }
}
