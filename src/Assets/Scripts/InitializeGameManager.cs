/*
 * Sets up the game manager when a scene starts without it. In that case Awake runs runBeforeInit,
 * initializes the GameManager and starts InitializeLevel; runOnAwake runs on every Awake either
 * way. InitializeLevel waits a frame and may create the save serializer. With a content manager,
 * it loads the profiler's area and first level and starts profiling when profiling is enabled, and
 * otherwise loads the content manager's own area and level. Without a content manager, levels
 * start at spawnLocation.
 */
using AlriVex;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FullInspector;

namespace AlriVex
{

    public class InitializeGameManager : MonoBehaviour 
	{
        [Header("Run if not initialized")] 
        public Transform spawnLocation; 
        public WorldSequence runBeforeInit;
        public ContentManager contentManager; 

        [Header("Run always")]
        public WorldSequence runOnAwake;


        public ProfileDude profileDude;
        public bool createSerializer = true;

        void Awake()
        {
            if ( !GameManager.IsInitialized() )
            {
                Utilities.DebugLog( "InitializeGamemanager Awake" ); 

                // Called with id -1 and no values, before the GameManager is initialized.
                if ( this.runBeforeInit )
                    this.runBeforeInit.Function( -1 ); 

                GameManager.InitialGameManager();
                StartCoroutine( InitializeLevel() );
            }

            if ( this.runOnAwake )
                this.runOnAwake.Function( -1 ); 
        }

        public IEnumerator InitializeLevel()
        {
            // Resumes on a later frame, after this Awake and the rest of the scene's startup calls
            // have returned.
            yield return null;

            if (this.createSerializer)
                SaveSystem.CreateSerializer();

            if (this.contentManager)
            {
                Utilities.DebugLog("InitializeGamemanager Call ContentManager");
                
                if ( this.profileDude && this.profileDude.ProfileDudeEnabled )
                {
                    // Yielding on the load means levels are initialized only after the area has
                    // finished loading.
                    yield return this.contentManager.LoadWithCode( this.profileDude.Area, false );
                    LevelImproved.InitializeLevels( this.profileDude.FirstLevel );
                    this.profileDude.StartProfiling(); 
                }
                else
                {
                    yield return this.contentManager.LoadWithCode(this.contentManager.area, false);
                    LevelImproved.InitializeLevels(this.contentManager.level);
                }
                
            }
            else
            {
                LevelImproved.InitializeLevels( this.spawnLocation.position );
            }
        }
	}

}
