/*
 * Holds camera data set in the inspector: a one-time target position, CameraFollow settings, and
 * an optional far clipping plane.
 */
using AlriVex;
using UnityEngine;

namespace AlriVex
{
    public class CameraSettings : MonoBehaviour 
    {

        [Header("One time")]
        public Transform positionToSet; 

        [Header("Settings to apply")]
        public CameraFollow.CameraSettings settings;
        [Tooltip("Any value less than 0 is ignored")]
        public float farClippingPlane = -1;


        public void ApplySettings() 
        {

        }
        
    }
}
