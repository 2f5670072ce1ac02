/*
 * Handles the intro handoff from a handheld level to first-person control in a chair. On Start a
 * coroutine waits one frame and marks the scene as the intro if a level name matches. It also
 * moves the follow transform onto the configured layer and, once the gameboy level reports loaded,
 * attaches it to the hand. During the intro, Update polls until that level is loaded and the main
 * portal is in use. It then starts Sequence once, which seats the player, locks control, zooms the
 * camera and finally restores control and plays the tutorial clip.
 */
using AlriVex;
using UnityEngine;
using UnityEngine.Video;
using System.Collections;
using System.Collections.Generic;

namespace AlriVex
{
    public class GameboySequence : MonoBehaviour
    {
        [ReadOnly]
        public bool isIntro;
        public bool hasRan; 

        public bool shouldRun = true;
        public Gameboy gameboy;
        public GameObject gameboyScreen;
        public float fpcSwitchWaitTime;
        public Transform chairPoint;

        public string levelToMoveTo;
        public LevelImproved gameboyLevel;

        public WorldDisplay tutorialTV;

        public VideoClip tutorialClip;

        public Color c;

        public string introLevelName; 

        public string layer;
        public SignGroupData signgroupData;
        public Transform gameboyHandTransform;
        public Transform gameboyFollowTrans;
        public float t;

        public void Start()
        {
            StartCoroutine( WaitForLevelLoad() ); 
        }

        IEnumerator WaitForLevelLoad() 
        {
            // The level name is read one frame after Start rather than during it.
            yield return null; 

            Debug.Log( "LevelName " + LevelImproved.CurrentLevelName() );

            // A match on either the content manager's level or the current level name counts as
            // the intro.
            if ( ContentManager.instance.level == this.introLevelName || LevelImproved.CurrentLevelName() == this.introLevelName )
            {
                this.isIntro = true;
                gameboy.areaNumber--;

                FirstPersonController_Brain.HudCameraVisible( false );
                FirstPersonController_Brain.TriggerAnimation( "armsup" );
            }

            int layerInt = LayerMask.NameToLayer( this.layer );
            Utilities.ChangeLayerAll( this.gameboyFollowTrans.gameObject, layerInt ); 

            // The loop polls once per frame, so parenting to the hand waits for the gameboy level
            // to load.
            while ( this.gameboyLevel.status != LevelImproved.Status.loaded )
                yield return null;

            this.gameboyFollowTrans.parent = this.gameboyHandTransform;
            // Zero local position and identity rotation snap the object exactly onto the hand
            // transform.
            this.gameboyFollowTrans.localPosition = Vector3.zero;
            this.gameboyFollowTrans.localRotation = Quaternion.identity; 

            yield return new WaitForSeconds(1);

            // Outside the intro the HUD camera returns after one second, but in the intro it stays
            // hidden as set above.
            if ( !this.isIntro ) 
            {
                FirstPersonController_Brain.HudCameraVisible( true );
            }
        }


        public void Update()
        {
            if ( !this.isIntro )
                return;

            // Sequence sets hasRan before its first yield, so the coroutine is started only once.
            if (!this.hasRan)
            {
                if (this.gameboyLevel.status == LevelImproved.Status.loaded && Gameboy.MainPortalInUse())
                {
                    StartCoroutine(Sequence());
                }
            }
        }

        IEnumerator Sequence()
        {
            this.hasRan = true;

            PlayerMotorBest.ClearAnimations();

            // The camera-to-head offset is stored before follow is turned off.
            Vector3 offset = CameraFollow.GetPosition() - FirstPersonController_Brain.instance.controller.head.position;
            FirstPersonController_Brain.instance.offset = offset;
            FirstPersonController_Brain.instance.follow = false;

            FirstPersonController_Brain.TransitionToFPC( this.chairPoint, false );
            Cursor3D.instance.SetMode( Cursor3D.CursorMode.reticle );
            FirstPersonController_Brain.SetControllerActive(false);
            FirstPersonController_Brain.TriggerAnimation("buttonpress");

            ContentManager_Audio.SetEvent( "Gameboy_Completed", true );

            yield return new WaitForSeconds(5);

            while ( this.signgroupData.cam.orthographicSize != 2 )
            {
                // MoveTowards returns exactly 2 once it is within 3 * deltaTime, so the equality
                // loop ends. For example, a size of 5 needs about one second.
                this.signgroupData.cam.orthographicSize = Mathf.MoveTowards( this.signgroupData.cam.orthographicSize, 2, 3 * Time.deltaTime ); 
                yield return null;  
            }

            yield return new WaitForSeconds( 1 );

            this.signgroupData.ResetColor_Background( false );
            this.shouldRun = false;

            FirstPersonController_Brain.SetControllerActive( true );
            this.tutorialTV.SetVideoClip( this.tutorialClip );
        }


        public void OnTriggerEnter(Collider other)
        {
            // The main camera re-enables follow only before the sequence has run.
            if ( !this.hasRan && other.CompareTag( "MainCamera" ) )
            {
                FirstPersonController_Brain.instance.follow = true;
            }
        }
    }

}
