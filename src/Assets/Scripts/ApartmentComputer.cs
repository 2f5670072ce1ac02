/*
 * Handles the apartment desk computer. Interacting seats the player at the chair point with the
 * cursor hidden. If the machine is powered and the player controller reports the floppy disk as
 * moving, it also signals the machine and animates the disk going in. The screen material shows
 * the power texture at start, the floppy texture once the machine calls PowerOn, and the long-jump
 * texture when insertion completes. While the component is enabled, UpdateFrame is registered with
 * TimeManager and lets the player leave the chair with the Interact button.
 */
using AlriVex;
using UnityEngine;
using UnityEngine.Video;
using System.Collections;
using System.Collections.Generic; 

namespace AlriVex {

    	public class ApartmentComputer : FirstPersonController_Brain.I3DInteractable
	{
        [ReadOnly]
        public bool inView;

        public Survey survey;
        public List<MeshRenderer> meshRenderer;

        public VideoPlayer video;
        public VideoClip endingClip;
        public VideoClip creditsClip; 

        public Transform chairPoint;
        public FirstPersonController_Brain.I3DInteractable floppyDisk;
        public SequenceObject fakeFloppyDisk; 
        public bool justTransferred;
        public bool inChair;
        public bool playingVideo;
        public bool playingCredits; 
        
        public Material screenMat;
        public Texture powerTex;
        public Texture floppyTex;
        public Texture longJumpTex; 

        public ApartmentMachine machine;
        public int machineValue; 

        public override bool IsInteracting
        {
            get { return false; }
        }

        public override Vector3 InteractPosition
        {
            get
            {
                return transform.position;
            }
        }

        public override void Interact(Transform t)
        {
            this.inChair = true;
            // justTransferred makes UpdateFrame skip its next call. This stops the press that
            // seated the player from also standing them up.
            this.justTransferred = true; 

            Cursor3D.instance.SetMode( Cursor3D.CursorMode.hidden );
            FirstPersonController_Brain.TransitionToPoint( chairPoint, false);

            if ( this.machine.isPowered && FirstPersonController_Brain.instance.IsMoving( this.floppyDisk ) )
            {
                // machineValue is passed as the function id. If it is 2, ApartmentMachine records
                // the computer signal and reveals its button, but only while powered and not yet
                // signalled.
                this.machine.Function( this.machineValue, 0 );
                StartCoroutine( InsertFloppy() );
            }
        }

        public void Start() 
        {
            this.screenMat.mainTexture = powerTex; 
        }

        public void OnEnable()
        {
            TimeManager.AddToUpdate(new TimeManager.UpdateActionFloat(UpdateFrame), false);
        }

        public void OnDisable()
        {
            TimeManager.RemoveFromUpdate(new TimeManager.UpdateActionFloat(UpdateFrame));
        }

        public void PowerOn() 
        {
            Debug.Log( "Power on" );
            this.screenMat.mainTexture = this.floppyTex; 
        }

        IEnumerator InsertFloppy() 
        {
            // The real disk is hidden and the fake disk object, which carries the insertion
            // animation, is shown in its place.
            this.floppyDisk.gameObject.SetActive(false);
            this.fakeFloppyDisk.gameObject.SetActive(true);

            yield return new WaitForSeconds(1f);

            // Waits a frame at a time until StepSim reports that the "Inserted" marker has been
            // reached. Only then does the screen switch textures.
            while ( !this.fakeFloppyDisk.StepSim("Inserted") )
                yield return null;

            this.screenMat.mainTexture = this.longJumpTex; 
        }

        /// <summary>
        /// Plays the ending clip and then the credits clip, waiting for each to finish. After that
        /// it opens the survey 2 s later, if a survey is assigned.
        /// </summary>
        IEnumerator ComputerSequence() 
        {
            this.playingVideo = true; 

            this.floppyDisk.gameObject.SetActive(false);
            this.fakeFloppyDisk.gameObject.SetActive(true);

            yield return new WaitForSeconds(1f);

            while ( !this.fakeFloppyDisk.StepSim("Inserted") )
                yield return null;

            video.isLooping = false;
            video.clip = endingClip;

            // Each wait loop holds while the clip is not yet prepared or is still playing. It
            // therefore ends only after that clip's playback has stopped.
            yield return null;

            while (video.isPlaying || !video.isPrepared)
                yield return null;

            playingVideo = false;
            this.playingCredits = true;

            this.video.clip = this.creditsClip;
            yield return null;

            while (video.isPlaying || !video.isPrepared)
                yield return null;

            if (this.survey)
            {
                yield return new WaitForSeconds(2f);
                this.survey.OpenSurveyWindow();
            }

            Debug.Log("End of sequence");
        }

        /// <summary>
        /// Runs once per frame through TimeManager and handles leaving the chair.
        /// </summary>
        public void UpdateFrame(float dt)
        {
            if (this.justTransferred)
            {
                this.justTransferred = false; 
                return;
            }

            // Input is ignored while a video is playing or when the player is not seated.
            if (this.playingVideo || !this.inChair)
                return; 

            if(InputManager.GetButtonDown("Interact"))
            {
                this.inChair = false;

                // Hands control back to the first-person controller from the chair point and
                // restores the reticle cursor.
                FirstPersonController_Brain.TransitionToFPC( chairPoint, false);
                Cursor3D.instance.SetMode(Cursor3D.CursorMode.reticle);
            }
        }
   		
	}
}
