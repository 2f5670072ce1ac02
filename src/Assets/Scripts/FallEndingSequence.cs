/*
 * Runs the falling ending. Function starts a coroutine that records the start time, enables
 * drawing in OnGUI, and then waits until Escape is pressed to quit the application. OnGUI draws a
 * full-screen white overlay whose alpha follows fadeCurve over fadeTime seconds. Once the curve
 * value reaches 1, the ending texture is drawn on top, scaled to fit the screen.
 */
using AlriVex;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace AlriVex
{

    public class FallEndingSequence : WorldSequence
    {
        public Texture2D white;
        public Texture2D texture;
        WaitForSeconds wait1;
        float fadeAmount = 1;
        public float fadeTime;
        public AnimationCurve fadeCurve;
        bool play;
        float startTime;

        public override void Function(int propID, params int[] values)
        {
            StartCoroutine( WaitForEnd() );
        }

        IEnumerator WaitForEnd()
        {
            this.play = true;
            this.startTime = Time.time;

            bool quit = false; 

            while ( !quit )
            {
                if ( Input.GetKeyDown( KeyCode.Escape ) )
                {
                    quit = true; 
                    Application.Quit();   
                }

                yield return null; 
            }
        }
        void OnGUI()
        {
            if (!this.play)
                return;

            // The curve input is elapsed time over fadeTime, clamped to 0..1. For example, with
            // fadeTime 4, after 2 s the curve is sampled at 0.5, and from 4 s on it is sampled at
            // 1.
            fadeAmount = fadeCurve.Evaluate( Mathf.Clamp01( (Time.time - startTime)/fadeTime ) );

            // white flash
            GUI.color = new Color(1, 1, 1, fadeAmount);
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), this.white); 

            // The texture appears only when the curve's value reaches 1.
            if (fadeAmount >= 1)
            {
                GUI.color = new Color(1, 1, 1, 1);
                GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), this.texture, ScaleMode.ScaleToFit); 
            }
        }
    }
}
