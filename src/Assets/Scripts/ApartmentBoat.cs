/*
 * Runs the boat send-off ending when the player interacts with it. Interact starts a coroutine
 * that sets the music progress parameter, switches the game state to credits, disables options and
 * seats the player at the chair point. It then steps the head and winch sequences frame by frame
 * to their named markers, and only after that plays the spool, lerch and boat sequences together.
 * Fixed waits then fade the screen, start the credits and finally allow quitting. Meanwhile the
 * cable's first endpoint is moved to tether point A every frame, so the cable follows it as the
 * boat moves.
 */
using AlriVex;
using UnityEngine;
using System.Collections;


namespace AlriVex
{

   
	public class ApartmentBoat : FirstPersonController_Brain.I3DInteractable
	{
        public Credits credits;

        public Transform reachPoint;
        public LineRenderer cable; 
        public Transform cableTetherPointA;
        public Transform cableTetherPointB; 

        public FollowObject enterFollow; 
        public SequenceObject enterSequence; 

        public FollowObject followHeadRot;
        public FollowObject followHeadPos; 

        public SequenceObject winchSequence;
        public SequenceObject winchSpoolSequence;

        public SequenceObject headSequence;

        public SequenceObject boatLerch;
        public SequenceObject boatSequence;

        public Transform chairPoint;
        public bool justTransferred;
        public bool inChair;

        public override bool IsInteracting
        {
            get { return false; }
        }

        public override Vector3 InteractPosition
        {
            get
            {
                return this.reachPoint.position;
            }
        }

        public void Start()
        {
            // Both cable endpoints are placed once here. Afterwards only endpoint 0 is refreshed,
            // by Update.
            this.cable.SetPosition( 0, this.cableTetherPointA.position );
            this.cable.SetPosition( 1, this.cableTetherPointB.position );
        }

        bool boatMoving; 
        public override void Interact(Transform t)
        {
            StartCoroutine( ClassicBoatSendoff() );
        }

        IEnumerator ClassicBoatSendoff() 
        {
            ContentManager_Audio.SetParameterEvent("Apartment_Music_Progress",1);
            GameManager.SetGameState( GameState.credits );
            Options.isDisabled = true;

            this.boatMoving = true;
            this.inChair = true;
            this.justTransferred = true;

            Cursor3D.instance.SetMode( Cursor3D.CursorMode.hidden );

            CameraFollow.instance.smooth = 1.8f;
            CameraFollow.instance.angleSmooth = 1.8f;

            FirstPersonController_Brain.TransitionToPoint( this.chairPoint, false );
            this.enterSequence.Play( true );

            this.enterFollow.isGlobal = true;
            this.followHeadRot.isGlobal = true;
            this.followHeadPos.isGlobal = true;

            yield return new WaitForSeconds(1f);

            // StepSim is called once per frame until it returns true for the "end" marker. This
            // makes the winch wait until the head sequence has reached its end.
            while ( !this.headSequence.StepSim( "end" ) )
                yield return null;

            while ( !this.winchSequence.StepSim( "on" ) )
                yield return null;

            // These three sequences start only once the winch has reached its "on" marker.
            this.winchSpoolSequence.Play(true);
            this.boatLerch.Play(true);
            this.boatSequence.Play(true);

            // From here the ending runs on fixed waits: the fade comes 10 s after the boat starts,
            // the credits 5 s later, and quitting is allowed 8 s after that, 23 s in all.
            yield return new WaitForSeconds(10f);

            ContentManager.BlackScreenFadeOut( false, false);

            yield return new WaitForSeconds(5f);

            credits.PlayCredits();

            yield return new WaitForSeconds(8f);

            credits.EnableQuit();
        }

        /// <summary>
        /// Keeps endpoint 0 on tether point A each frame. Endpoint 1 stays where Start placed it.
        /// </summary>
        public void Update() 
        {
            this.cable.SetPosition( 0, this.cableTetherPointA.position );
        }

   }
}
