using UnityEngine;
using System.Collections.Generic;
using System.Text;

/**
 * @brief Class used to help transition between the 2D and 3D levels
 * 
 */
namespace AlriVex
{
    public class ApartmentManager :  FirstPersonController_Brain.I3DInteractable
    {
        private StringBuilder sb;

        //Keep track of the 2D level and 3D version of that same level
        public LevelImproved level2D;
        public Level3D level3D;

        public bool first = true;

        public bool inReach;

        public Transform chairPoint;
        private bool justTransferred;

        public string signGUID;

        public Vector3 playerPos;

        public override bool IsInteracting { get { return false;  } }

        public override Vector3 InteractPosition { get { return transform.position; } }

        //Function that renders the sign groups and transfers the player into the 2D level
        public override void Interact(Transform t)
        {
            LevelImproved lvl = LevelImproved.GetLevel("gameboy");

            List<SignGroup> signGroups = lvl.GetSignGroups();


            for (int i = 0; i < lvl.SignGroupCount; i++)
            {
                signGroups[i].Render(2f);
            }

            if (!string.IsNullOrEmpty(signGUID))
            {
                LevelImproved.SetActiveLevel(level2D, signGUID, false);

                SignGroup signGroup = level2D.GetSignGroup(signGUID);
                PlayerMotorBest.SetPosition(signGroup.transform.TransformPoint(playerPos));
            }
            else
            {
                LevelImproved.SetActiveLevel(level2D, false);
                GameManager.SpawnPlayer();
            }


            justTransferred = true;
            FirstPersonController_Brain.TransitionToSignLevel(chairPoint, true);
        }

        void Awake()
        {
            sb = new StringBuilder();
        }
        //Update the 3D level depending on the assets being used to save the current state of the 2D level
        public void Update3DLevel()
        {
            if (level2D.status == LevelImproved.Status.unloaded)
            {
                level2D.Load(true, false);
            }

            level2D.SaveInto(sb, level3D.entityTypes);

            if (first)
            {
                sb.Append("|T:Link:G:gr86dxk6:PA:-1:|\r\nTP\r\n0,0,0\r\nTR\r\n0,0,0\r\nA\r\nkjy2srbx\r\nB\r\nl9a6ax9t\r\nBD\r\n(1.0, 0.0, 0.0)\r\nU\r\nFalse\r\n|T:Link:G:gr8nnxk6:PA:-1:|\r\nTP\r\n0,0,0\r\nTR\r\n0,0,0\r\nA\r\nqkjw820e\r\nB\r\n2oip2vky\r\nBD\r\n(0.0, 1.0, 0.0)\r\nU\r\nFalse\r\n");
                first = false;
            }

            level3D.LoadWith(sb.ToString());
        }

        public void OnEnable()
        {
            TimeManager.AddToUpdate(UpdateFrame, false);
        }

        public void OnDisable()
        {
            TimeManager.RemoveFromUpdate(UpdateFrame);
        }

        /**
        * When the player is in reach of pressing the switch to go to the 2D and 3D level, 
        * If the 2D level has been loaded, then release it from use
        * If the level is unloaded, load the 2D level from the current state of the 3D level
        */
        void OnTriggerEnter(Collider other)
        {
            if (other.tag == "FPC" || other.tag == "FPC_Portal")
            {
                if (level2D.status == LevelImproved.Status.loaded)
                {
                    level2D.Unload();
                }

                if (level2D.status == LevelImproved.Status.unloaded)
                {
                    level3D.SaveInto(sb);
                    level2D.LoadWith(sb.ToString());

                }

                inReach = true;
            }
        }

        //When the player leaves the button to switch from 2D to 3D, then release the 2D level reference
        void OnTriggerExit(Collider other)
        {
            if (other.tag == "FPC" || other.tag == "FPC_Portal")
            {
                level2D.Unload();
                inReach = false;
            }
        }

        /**
         * Function that looks for the interact input while the player is in puzzle mode
         * If the player presses it in the current 2D level, then transition them back to the first person view
         */
        public void UpdateFrame(float dt)
        {
            GameState state = GameManager.GetGameState();

            if (state != GameState.puzzleMode && state != GameState.FPC)
            {
                return;
            }

            if (justTransferred)
            {
                justTransferred = false;
                return;
            }

            //Load the 3D level into the LevelImproved data
            if (InputManager.GetButtonDown("Interact") && level2D && level2D.IsCurrent && state == GameState.puzzleMode)
            {
                level2D.SaveInto(sb, level3D.entityTypes);
                level3D.LoadWith(sb.ToString());

                // get all the sign groups in this loaded level (could be more than one)
                List<SignGroup> signGroups = level2D.GetSignGroups();
                // for each sign group...
                for (int i = 0; i < level2D.SignGroupCount; i++)
                {
                    // render all the signs at once on its canvas
                    signGroups[i].Render(2f);
                }

                // get current sign group
                SignGroup currentSignGroup = LevelImproved.currentSignGroup;
                signGUID = currentSignGroup.info.guid;

                //Ensure local player position is relative to sign group (i.e. in local space)
                playerPos = currentSignGroup.transform.InverseTransformPoint(PlayerMotorBest.GetPosition3());


                // unload sign level (i.e. level switch)
                LevelImproved signLevel = LevelImproved.GetLevel("gameboy");
                LevelImproved.SetActiveLevel(signLevel, false);

                // spawn player should skip the spawn location argument, we do not need to set position here
                // see public function GameManager.SpawnPlayer()
                GameManager.SpawnPlayer(); // save and jump / teleport back to last spawn point

                FirstPersonController_Brain.TransitionToFPC(chairPoint, true);

                // reset to nonphysical cursor
                Cursor3D.instance.SetMode(Cursor3D.CursorMode.reticle);
            }
        }

    }
}
