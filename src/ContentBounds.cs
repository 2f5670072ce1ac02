using UnityEngine;
using System.Collections.Generic;

namespace AlriVex
{
    /**
     * @brief A class used to store a collection of ContentData to load when the player approaches the collider
     * 
     * 
     */
    public class ContentBounds : MonoBehaviour {

        //Data for a level
        public ContentData data;
        //Game Object(s) that belong to the level
        public List<GameObject> entities;
        //The Audio Sources and the audio emitters belonging to them
        public List<SendParameterEvents> audioEvents;

        void Start()
        {
            //If there is a ContentManager to assist this, then add the entities and audio events to the content manager
            if (ContentManager.instance != null)
            {
                ContentManager.instance.AddSavableEntities(entities);
                ContentManager.instance.AddAudioEvents(audioEvents);
            }
        }
    }
}
