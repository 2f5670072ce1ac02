using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AlriVex
{
    public class GameManager : MonoBehaviour
    {
        public static int targetFramerate = 120; //Default to 120. It can go that high if the hardware allows it.

        //Used to scale up world, allows more accurate tile
        public const float scaleToQuad = 0.05f;
        public const float scaleToSign = 20;
        public const bool useScale = true;

        public PreloadLevelReference preloadLevelReference;
        public Material spriteTintMat;
        public Material linkMat;
        public Material linkBreakMat;

        public GameObject deathSplatter;

        public Transform spawnParent;

        public static GameManager instance;

        //Variables to store state of game
        public GameState currentGameState;
        GameState previousGameState = GameState.previous;

        WaitForSeconds WaitToResetDuration = new WaitForSeconds(1);

        public static bool IsInitialized()
        {
            return instance ? true : false;
        }

        /// <summary>
        /// Called at start of game
        /// 
        /// </summary>
        public static void InitialGameManager()
        {
#if UNITY_EDITOR
            bool gameBootInit = false;
            int sceneCount = SceneManager.sceneCount;
		
            for (int i = 0; i < sceneCount; i++)
                if (SceneManager.GetSceneAt(i).name == "Play_Internals")
			    {
                    gameBootInit = true;
                    break;
			    }

            if (!gameBootInit)
                return;
#endif
            //Load only if can't find in scene
            if (instance == null) {
                SceneManager.LoadSceneAsync("Play_Internals", LoadSceneMode.Additive);
                Application.targetFrameRate = targetFramerate;
                Application.backgroundLoadingPriority = ThreadPriority.Low;
            }
        }

        /// <summary>
        /// This should really only be called when instance = null;
        /// </summary>
        public void Awake()
        {
            instance = this;
        }

        //////////////////////////////////////////
        // Functions outside of GameManager
        // can read/write to current state

        #region Game State

        public static GameState GetGameState()
        {
            return instance.currentGameState;
        }

        public static GameState GetGameState_Previous()
        {
            return instance.previousGameState;
        }

        public static void SetGameState(GameState state)
        {
            if (state == GameState.previous)
                state = instance.previousGameState;

            //Enable/disable player, camera switch
            //Display based on type
            //To do this, must be bining to mere level change
            //After change
            switch (state) {
                case GameState.optionsMenu:
                    if (instance.currentGameState == GameState.FPC)
                        FirstPersonController_Brain.HudCameraVisible(false);

                    PlayerMotorBest.DisableMovement(true);

                    LevelImproved.current.DeactivateProps();
                    break;

                case GameState.puzzleMode:
                    PlayerMotorBest.DisableMovement(true);

                    //Can add entities / dynamic levels
                    LevelImproved.current.DeactivateProps();

                    LevelImproved.current.HidePuzzleGraphics(false);
                    break;

                case GameState.playing:
                    if (instance.currentGameState == GameState.puzzleMode) {
                        LevelImproved.current.ActivateProps();
                        LevelImproved.current.HidePuzzleGraphics(true);
                    }
                    else if (instance.currentGameState == GameState.failedLevel) {
                        LevelImproved.current.ResetProps();
                        PhysicsObjectManager.instance.CommitRecordedDeltas();

                        LevelImproved.current.ActivateProps();
                        PlayerMotorBest.HideVisual(false);
                        SpawnPlayer();

                        CameraFollow.SetPosition(LevelImproved.current.GetCameraPosition_Spawn, true);
                        CameraFollow.SetRotation(LevelImproved.current.GetCameraRotation_Spawn, true);
                    }
                    else if (instance.currentGameState == default(GameState)) {
                        SpawnPlayer();
                        CameraFollow.instance.EnableGO();

                        CameraFollow.SetPosition(LevelImproved.current.GetCameraPosition_Spawn, false);
                        CameraFollow.SetRotation(LevelImproved.current.GetCameraRotation_Spawn, false);

                    }
                    else if (instance.currentGameState == GameState.optionsMenu) {
                        LevelImproved.current.ActivateProps();
                    }

                    ActivatePlayer();
                    break;

                case GameState.failedLevel:
                    SpawnSplatter();
                    ContentManager_Audio.SetEvent("Player_Death");

                    PlayerMotorBest.DisableMovement(true);
                    PlayerMotorBest.HideVisual(true);

                    LevelImproved.current.DeactivateProps();
                    LevelImproved.current.RenderLevel(1f);
                    break;

                case GameState.notSpawned:
                    GameManager.DeactivatePlayer();
                    CameraFollow.instance.DisableGO();
                    break;

                case GameState.FPC:
                    if (instance.currentGameState == GameState.optionsMenu)
                        FirstPersonController_Brain.HudCameraVisible(true);

                    if (LevelImproved.current) {
                        PlayerMotorBest.DisableMovement();

                        LevelImproved.current.DeactivateProps();
                    }
                    break;
            }


            instance.previousGameState = instance.currentGameState;
            instance.currentGameState = state;

            InputManager.UpdateInputMode();
            CameraFollow.instance.UpdateCameraMode(state);
        }

        public static void ActivatePlayer()
        {
            CameraFollow.Activate(true);
            CameraFollow.instance.EnableGO();

            PlayerMotorBest.DisableMovement(false);
        }

        public static void DeactivatePlayer()
        {
            DeactivatePlayer(false);
        }

        public static void DeactivatePlayer(bool disableCamera)
        {
            PlayerMotorBest.DisableMovement();
            CameraFollow.Activate(false);

            if (disableCamera)
                CameraFollow.instance.DisableGO();
        }

        public static void SpawnPlayer()
        {
            PlayerMotorBest.ClearVelocity();
            PlayerMotorBest.ClearAnimations();
            PlayerMotorBest.SetPosition(LevelImproved.current.spawn.ToSpawn_Position);

            LevelImproved.current.ChangeSignGroup(LevelImproved.current.spawn.ToSpawn_SignGUID);
        }

        public static void SpawnSplatter()
        {
            LevelImproved.currentSignGroup.Render(3f);

            Instantiate(instance.deathSplatter, PlayerMotorBest.GetPosition3() + new Vector3(0, 0, -1), Quaternion.identity);
        }

        #endregion

        public void Respawn()
        {
            //Reload active level
            //Set player's position to toSpawn
            //Set camera's position to cameraTarget
            //Change player animation to idle

            SetGameState(GameState.playing);
        }

        #region Console Commands

        [ConsoleCommand("BookOne")]
        public static void BookOne()
        {
            ContentManager.LoadArea("subway", "subway_trans0");
        }

        [ConsoleCommand("BookTwo")]
        public static void BookTwo()
        {
            ContentManager.LoadArea("downtown", "downtown_trans2_5");
        }

        [ConsoleCommand("BookThree")]
        public static void BookThree()
        {
            ContentManager.LoadArea("university", "university_trans4");
        }

        [ConsoleCommand("BookFour")]
        public static void BookFour()
        {
            ContentManager.LoadArea("innercity", "innercity_trans3");
        }

        [ConsoleCommand("BookFive")]
        public static void BookFive()
        {
            ContentManager.LoadArea("rooftoptrainstation", "towertrainstation_trans1");
        }

        [ConsoleCommand("FrameRateCap_Set")]
        public static void FrameRateCap_Set(int framerate)
        {
            if (framerate > -2)
                Application.targetFrameRate = framerate;
        }

        [ConsoleCommand("FrameRateCap_Display")]
        public static string FrameRate_Display()
        {
            return Application.targetFrameRate.ToString();
        }

        [ConsoleCommand("Player_SetSkin")]
        public static void Player_SetSkin(string skinName)
        {
            Player_SkinType skintype = (Player_SkinType)System.Enum.Parse(typeof(Player_SkinType), skinName);
            PlayerMotorBest.SetPlayerSkin(skintype);
        }

        #endregion

        public static void FailedLevel()
        {
            if (instance.currentGameState != GameState.failedLevel) {
                GameManager.SetGameState(GameState.failedLevel);
                instance.StartCoroutine(instance.WaitToReset());
            }
        }

        IEnumerator WaitToReset()
        {
            yield return WaitToResetDuration;
            while (InputManager.AnyButtonDown())
                yield return null;

            Respawn();
        }
    }
}
