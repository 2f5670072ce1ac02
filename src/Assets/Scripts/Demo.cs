/*
 * Handles the end of the demo build and resetting it. The object stays active only in demo mode.
 * There, the main camera entering the end trigger freezes movement and puzzle mode and opens the
 * demo menu. After that, an optional countdown reloads the lobby when timeoutToReset reaches zero,
 * and an optional hold-R input resets after HOLD_DURATION seconds of holding. hasReset stops
 * Update after the first reset, so the lobby load is requested only once from here.
 */
using AlriVex;
using UnityEngine;
using Rewired;

namespace AlriVex
{
    public class Demo : MonoBehaviour 
    {
        [ReadOnly]
        public bool demoComplete;
        [ReadOnly]
        public bool hasReset;

        public bool useCountdownToRestart; 
        public float timeoutToReset = 30;
        public bool useInputToRestart;
        public const float HOLD_DURATION = 2.0f;

        float holdRestart_Down = -1;

        public void Start() 
        {    
            if ( ContentManager.IsDemoMode )
            {
                this.gameObject.SetActive( true );

                if (this.useInputToRestart == true )
                    PopupUI.SetDemoResetMenu( true ); 
            }
            else
            {
                this.gameObject.SetActive( false );
                PopupUI.SetDemoResetMenu( false ); 
            }

        }

        public void ResetGame()
        {
            this.hasReset = true;

            // Undoes the movement and puzzle-mode freeze applied by OpenDemoCompleteWindow before
            // the lobby is loaded.
            PlayerMotorBest.DisableMovement( false );
            PuzzleMode.Enabled = true;
            PopupUI.SetDemoMenu( false );

            ContentManager.LoadArea("Lobby", "LobbySpawn");
            Debug.Log("Demo complete");
        }

        public void Update()
        {
            if (this.hasReset)
                return; 

            if (this.demoComplete && useCountdownToRestart)
            {
                // The displayed value is truncated toward zero, so with 0.7 s left the timer shows
                // 0. The reset fires once the value reaches zero or goes below it.
                this.timeoutToReset -= Time.deltaTime;
                PopupUI.SetDemoTimeout( (int)this.timeoutToReset ); 
                if (this.timeoutToReset <= 0)
                {
                    ResetGame();
                }
            }

            if ( this.useInputToRestart )
                UpdateRestartOption();
        }

        void UpdateRestartOption()
        {
            // holdRestart_Down holds the time R was pressed; -1 means R is not held.
            if ( InputManager.GetKeyDown( KeyCode.R ) )
            {
                this.holdRestart_Down = Time.time;
            }
            else if ( InputManager.GetKeyUp( KeyCode.R ) )
            {
                this.holdRestart_Down = -1; 
                PopupUI.SetDemoResetProgress( 0 );
            }

            if ( this.holdRestart_Down != -1 )
            {
                // Progress is the held time divided by HOLD_DURATION, clamped to 0..1. For
                // example, holding for 1 s shows 0.5.
                PopupUI.SetDemoResetProgress( Mathf.Clamp01(( Time.time - this.holdRestart_Down ) / HOLD_DURATION) );

                if ( Time.time - this.holdRestart_Down >= HOLD_DURATION )
                {
                    ResetGame();
                    this.holdRestart_Down = -1; 
                }
            }
        }

        public void OpenDemoCompleteWindow()
        {
            // This guard makes sure repeated trigger entries open the window only once.
            if (this.demoComplete == false)
            {
                PlayerMotorBest.DisableMovement( true );
                PuzzleMode.Enabled = false;

                if (this.useCountdownToRestart)
                {
                    PopupUI.SetDemoTimeout( true ); 
                }

                PopupUI.SetDemoMenu( true ); 
                this.demoComplete = true;
            }
        }

        public void OnTriggerEnter(Collider other)
        {
            if (other.tag == "MainCamera")
            {
                OpenDemoCompleteWindow();
            }
        }
    }

}
