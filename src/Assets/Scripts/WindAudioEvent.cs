/*
 * Starts an FMOD event and feeds its "Camera Speed" parameter a value from 0 to 1. The input is
 * how far the camera moved since the last frame: that distance is scaled by mul, smoothed, then
 * mapped linearly from min..max to 0..1 and clamped.
 */
using UnityEngine;
using FMODUnity;

namespace AlriVex
{
    public class WindAudioEvent : MonoBehaviour
    {
        public StudioEventEmitter audioEvent;
        public bool playing;
        public float min;
        public float max;

        public Vector3 prev;
        public float vel;
        public float speed;
        public float top;

        public float lastFrameSpeed;

        public float mul = 1000;
        public float smoothTime = 0.4f;

        public void Start () {
            audioEvent.Play();
    	}
    	
    	public void Update () {
            Vector3 cur = CameraFollow.GetPosition();
            // A factor of 1 − e^(−2·dt) ties the smoothing to elapsed time; at 60 fps it closes
            // about 3.3% of the gap per frame.
            speed = Mathf.Lerp(speed, Vector3.Distance(cur, prev) * mul, 1f - Mathf.Exp(-2f * Time.deltaTime));
            
            Debug.Log("Speed delta " + (speed - lastFrameSpeed));

            lastFrameSpeed = speed;

            // For example, with min 10, max 50 and speed 30, this gives 20 / 40 = 0.5.
            float val = Mathf.Clamp(speed - min, 0, (max - min)) / (max - min);
            
            //Update FMOD event parameter
            audioEvent.SetParameter("Camera Speed", val, false);

            prev = cur;
    	}
    }
}
