using UnityEngine;
using System;
using System.Collections.Generic;

namespace AlriVex
{
    /**
     * 
     * Class used to stored data regarding audio sources, music and FMOD events for the game
     * 
     */
    public class ContentAudioGroup : MonoBehaviour
    {
        //Holds codes used for FMOD events
        public List<int> codes;
        //Contains data in regards to audio sources and the audio emitters that comprised them
        public List<ContentData> data;
        //FMOD audio events that can be played
        public List<ReceiveAudioEvents> events;
        //An FMOD parameter event
        public List<ReceiveParameterEvents> paramEvents;
        //Music the game can play based on the area the player is in
        public List<AreaMusic> music;
        //FMOD audio bank that is being used
        public FMODUnity.StudioBankLoader audioBank;

        /**
         * Confirm if an FMOD code is stored in the group
         * 
         * Pass a code for an FMOD event
         * @return true if the code is contained, and false otherwise
         */
        public bool ContainsCode(int code)
        {
            if (codes.Contains(code))
            {
                return true;
            }

            return false;
        }

        /**
        * Function used to retreive all audio events, music and FMOD audio parameters
        */
        public void InitializeGroup()
        {
            if (events.Count == 0)
            {
                events = new List<ReceiveAudioEvents>(GetComponentsInChildren<ReceiveAudioEvents>());
            }

            if (paramEvents.Count == 0)
            {
                paramEvents = new List<ReceiveParameterEvents>(GetComponentsInChildren<ReceiveParameterEvents>());
            }

            if (music.Count == 0)
            {
                music = new List<AreaMusic>(GetComponentsInChildren<AreaMusic>());
            }
        }

        #region Get/Set
        /**
         * @brief Set the group active and load or unload its FMOD audio bank
         * 
         * @param value: If it has been turned on or off
         * @param loadUnloadAudioBanks: If the audio bank should be loaded(value = true) or unloaded(value = false)
         */
        public void SetActive(bool value, bool loadUnloadAudioBanks)
        {
            //If the audio banks need to be loaded or unloaded
            if (loadUnloadAudioBanks && audioBank)
            {
                //If the group is being turned on, then load the audio bank
                if (value)
                {
                    if(this.gameObject.activeSelf != value)
                    {
                        audioBank.Load();
                    }
                    
                }
                //If the audio group has been active and the value is false, then release the references to the FMOD refereces
                else if (this.gameObject.activeSelf != value)
                {
                    audioBank.Unload();
                }
            }

            //Set the FMOD group active. This will have a SetActive for the Unity game object turn on or off

            
            this.gameObject.SetActive(value);
        }
        //Function used to get a FMOD audio event
        
        private ReceiveAudioEvents GetEvent(string name)
        {
            for (int i = 0; i < events.Count; i++)
            {
                ReceiveAudioEvents rae = events[i];

                if (rae.IsAvailable && rae.eventName == name)
                {
                    return rae;
                }
            }

            return null;
        }
        //Function used to get a FMOD audio Parameter event
        private ReceiveParameterEvents GetParamEvent(string name)
        {
            for (int i = 0; i < paramEvents.Count; i++)
            {
                ReceiveParameterEvents rae = paramEvents[i];

                if (rae.eventName == name)
                {
                    return rae;
                }
            }

            return null;
        }

        /**
         * Log the position of the transform given for the FMOD audio event
         * 
         * @param name, String name of the event 
         * @param trans, Transform of the object
         */
        public void SetEventTransform(string name, Transform trans)
        {
            Debug.Log(name + " " + trans.position);
            ReceiveAudioEvents rae = GetEvent(name);

            //If the audio emitter with the name does not exist in the current group
            if (rae == null)
            {
                return;
            }
        }

        /**
         * Get the bool that shows if the event is currently being played
         * 
         * @param name, The event name
         * @return bool whether the event is currently playing or not
         * 
         */
        public bool IsPlaying(string name)
        {
            ReceiveAudioEvents rae = GetEvent(name);

            //If the audio emitter with the name does not exist in the current group
            if (rae == null)
            {
                return false;
            }

            return rae.IsPlaying();
        }

        /**
         * Set the parameters associated to the event that is being played
         * 
         * @param eventName, The FMOD event that is currently playing
         * @param value, the value that the paramater will be set to
         * 
         */
        public void SetParameter(string eventName, float value)
        {
            ReceiveParameterEvents rae = GetParamEvent(eventName);

            //If the audio parameter event with the name does not exist in the current group
            if (rae == null)
            {
                return;
            }

            rae.SetParameter(value);
        }

        /**
         * Set the FMOD event to play or stop
         * 
         * @param name, The FMOD event that is being played
         * @param state, Whether the event will be playing(true) or stopped(false)
         * 
         */
        public void SetEvent(string name, bool state)
        {
            ReceiveAudioEvents rae = GetEvent(name);

            //If the audio emitter with the name does not exist in the current group
            if (rae == null)
            {
                return;
            }

            //If the audio event will be played, then play the event
            if (state)
            {
                rae.Play();
            }
            //Otherwise, stop the audio event from playing
            else
            {
                rae.Stop();
            }
        }
        #endregion
    }
}
