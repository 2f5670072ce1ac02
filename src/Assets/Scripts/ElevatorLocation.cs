/*
 * Plain data for an elevator stop: focus point and length, target level and scenes, sign group,
 * code, floor number and travel direction.
 */
using AlriVex;
using UnityEngine;

namespace AlriVex
{
    public class ElevatorLocation : MonoBehaviour 
    {

        public int focusLength;
        public Transform focusPoint;
        public string levelName;
        public int signGroupID;
        public string[] scenes;
        public int code;
        public int floorNumber;
        public bool directionForward;
    	
    }
}
