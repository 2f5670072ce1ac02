/*
 * Runs the in-game options menu and applies its settings. UpdateMenu is called from TimeManager's
 * Update and opens or closes the menu on the Options Menu button or after Resume. Opening moves
 * the camera to the nearest world display and hides the cursor. Closing sends the camera back, and
 * UpdateMenu restores camera control, cursor mode and game state only once the camera arrives.
 * LoadValues restores saved values at Awake, SaveOptions writes them at quit, and the static
 * members act on the first instance to wake.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using GameDataEditor;
using UnityEngine.UI;
using System.Collections.Generic;

namespace AlriVex
{
    public class Options : MonoBehaviour
    {
        public float volumeScale = 1;

        public Camera renderCamera;
        public Canvas userReportCanvas;
        public Canvas hudCanvas;
        public FPSMenu fpsMenu;

        public Button_Slider sensitivity_Slider;

        public WorldDisplay defaultWorldDisplay;

        public RectTransform optionsMenuTrans;


        public Button_Slider volume_MenuItem;
        public Button_Slider sensitivity_MenuItem;
        public Button_Slider quality_MenuItem;
        public Button_ValueList resolution_MenuItem;
        public Button_Switch fullscreen_MenuItem;
        public Button_Switch vsync_MenuItem;

        Resolution[] resolutions;

        float prevClippingPlane = 0;
        public Vector3 prevPosition;
        public Vector3 prevRotation;
        public Cursor3D.CursorMode prevCursorMode;

        /// <summary>
        /// isOpen tracks whether the menu is showing. closing is set by Close and stays set until
        /// the camera reaches its target. closeMenu is a request from Resume that UpdateMenu turns
        /// into a Close.
        /// </summary>
        bool isOpen = false;
        /// <summary>
        /// When set, UpdateMenu ignores the button and Resume requests, but a close already under
        /// way still finishes.
        /// </summary>
        public static bool isDisabled;
        /// <summary>
        /// Set only by the first Awake, and the static members read through it.
        /// </summary>
        static Options instance;

        /// <summary>
        /// When set, Close re-renders all levels and then clears it.
        /// </summary>
        bool shouldRefreshSigns;
        bool closing;
        bool closeMenu;

        public GameObject firstSelected;
        public Rewired.Integration.UnityUI.RewiredStandaloneInputModule inputModule;
        public UnityEngine.EventSystems.EventSystem eventSystem;
        public bool wasPlayerDisabled;



        [ConsoleCommand("HideUI")]
        public static void HideUI(bool value)
        {
            // Hides both canvases when value is true. Does nothing before an instance exists.
            if (instance) {
                instance.hudCanvas.enabled = !value;
                instance.userReportCanvas.enabled = !value;
            }
        }

        void Awake()
        {
            // Only the first Options to wake becomes the instance, but every instance still loads
            // its values.
            if (!instance)
                instance = this;

            LoadValues();
        }

        [ConsoleCommand("TestingToggle")]
        public static void ToggleTesting()
        {
            // A vSync count of 1 means normal mode, so this switches into testing mode. Otherwise
            // it switches back.
            instance.TestingMode((QualitySettings.vSyncCount == 1) ? true : false);
        }

        public void TestingMode(bool value)
        {
            // Testing mode turns vSync off, removes the frame cap (-1) and shows the FPS counter.
            // Normal mode restores vSync and a 120 fps cap.
            QualitySettings.vSyncCount = value ? 0 : 1;
            Application.targetFrameRate = value ? -1 : 120;

            FPSMenu.ShowFPS(value);
        }

        public void SaveOptions()
        {
            // Only volume, sensitivity and vsync are stored. LoadValues reads quality and
            // fullscreen back from QualitySettings and Screen.
            PlayerPrefs.SetInt("volume", volume_MenuItem.ValueInt);
            PlayerPrefs.SetInt("sensitivity", sensitivity_MenuItem.ValueInt);
            PlayerPrefs.SetInt("vsync", vsync_MenuItem.ValueInt);
        }

        public static FPSMenu GetFPSMenu { get { return instance.fpsMenu; } }

        void FindOptionsDisplay()
        {
            WorldDisplay wd;

            // Uses the 3D lookup in first-person mode and the other lookup elsewhere, both from
            // the camera's position.
            if (GameManager.GetGameState() == GameState.FPC) {
                wd = WorldDisplay.GetClosestDisplay3D(CameraFollow.GetPosition());
            }
            else {
                wd = WorldDisplay.GetClosestDisplay(CameraFollow.GetPosition()); 
            }
            // A null result leaves defaultWorldDisplay null either way, so Open returns early.
            if (wd != instance.defaultWorldDisplay) {
                defaultWorldDisplay = wd;
            }
        }


        public void NewGame()
        {
            isOpen = false;
            closeMenu = false;
            ContentManager.LoadArea("Lobby", "LobbySpawn");
        }

        public void SetGraphicsLevel(float index)
        {
            // Changing the quality level can change vSync, so the current count is kept here and
            // put back afterwards.
            int vSync = QualitySettings.vSyncCount;

            // Maps the 0..1 slider fraction to a quality level. For example, 1.0 gives 2, and 0.5
            // gives 0.5, which truncates to 0.
            QualitySettings.SetQualityLevel((int)(index * 3 - 1), true);
            QualitySettings.vSyncCount = vSync;
        }

        public void SetScreenResolution(int index)
        {
            ResolutionManager.Instance.SetResolution(index, Screen.fullScreen);
        }

        public void SetFullscreen(bool value)
        {
            StartCoroutine(SetFullScreenRoutine(value));
        }

        private IEnumerator SetFullScreenRoutine(bool value)
        {
            // The resolution list is re-read and refreshed only after the end of the frame in
            // which the new fullscreen mode was set.
            ResolutionManager.Instance.UpdateDisplayResolution();
            ResolutionManager.Instance.SetFullScreen(value);

            yield return new WaitForEndOfFrame();

            ResolutionManager.Instance.InitResolutions();
            UpdateResolutionList(value);
        }

        public void SetVSync(bool on)
        {

            QualitySettings.vSyncCount = on ? 1 : 0;
        }

        public void SetMasterVolume(float volume)
        {
            // Scales the volume and then clamps it to 0..1 for the master bus. For example, 0.8
            // with volumeScale 1.5 becomes 1.2, which clamps to 1.
            FMODUnity.RuntimeManager.GetBus("bus:/").setVolume(Mathf.Clamp01(volume * volumeScale));
        }


        public void SetCursorSensitivity(float sens)
        {
            // A slider fraction of 0..1 becomes a sensitivity of 0..2.
            Cursor3D.Sensitivity = sens*2;
        }

        public void LoadValues()
        {
            // Each saved value falls back to the item's current value when no key exists. Apply
            // then passes it through the item's change event.
            volume_MenuItem.ValueInt = PlayerPrefs.GetInt("volume", volume_MenuItem.ValueInt);
            volume_MenuItem.Apply();

            sensitivity_MenuItem.ValueInt = PlayerPrefs.GetInt("sensitivity", sensitivity_MenuItem.ValueInt);
            sensitivity_MenuItem.Apply();

            // The menu item holds the quality level one above the QualitySettings index.
            quality_MenuItem.ValueInt = QualitySettings.GetQualityLevel() + 1;

            bool fullscreen = Screen.fullScreen;
            // Fullscreen is shown in the menu but not applied here.
            fullscreen_MenuItem.ValueBool = fullscreen;

            vsync_MenuItem.ValueInt = PlayerPrefs.GetInt("vsync", vsync_MenuItem.ValueInt);
            vsync_MenuItem.Apply();
        }


        private void UpdateResolutionList(bool isFullscreen)
        {
            resolution_MenuItem.values = ResolutionManager.Instance.GetResolutionList(isFullscreen);
            resolution_MenuItem.index = ResolutionManager.Instance.GetResolutionIndex(isFullscreen);
            resolution_MenuItem.UpdateValueText();
        }

        public void Open()
        {
            // The display is chosen again on every open. Without a display, the menu does not
            // open.
            FindOptionsDisplay();

            if (!defaultWorldDisplay)
                return;

            ContentManager_Audio.SetEvent("Options_Enter", true);
            // Remembered so that UpdateMenu can disable movement again once the close completes.
            wasPlayerDisabled = PlayerMotorBest.IsUserMovementDisabled();

            renderCamera.enabled = true;

            GameManager.SetGameState(GameState.optionsMenu);
            
            // The cursor mode, near clipping plane and camera target pose are saved here. Close
            // and UpdateMenu restore them.
            instance.prevCursorMode = Cursor3D.instance.mode;
            Cursor3D.instance.SetMode(Cursor3D.CursorMode.hidden);

            instance.eventSystem.SetSelectedGameObject(instance.firstSelected);

            instance.prevClippingPlane = CameraFollow.NearClippingPlane;
            CameraFollow.NearClippingPlane = instance.defaultWorldDisplay.nearClippingPlane;
            instance.prevPosition = CameraFollow.GetTargetPosition();
            instance.prevRotation = CameraFollow.GetTargetRotation();

            CameraFollow.SetPosition(instance.defaultWorldDisplay.cameraPosition.position, true);
            CameraFollow.SetRotation(instance.defaultWorldDisplay.cameraPosition.eulerAngles, true);
            // Camera interaction stays off until UpdateMenu finishes a close.
            CameraFollow.Interactable = false;
            

            instance.defaultWorldDisplay.DisplayOptionsScreen(true);

            isOpen = true;
        }

        public void Close()
        {
            ContentManager_Audio.SetEvent("Options_Exit", true);
            renderCamera.enabled = false;


            Vector3 position = Vector3.zero;
            Vector3 rotation = Vector3.zero;
            // The game state from before the options menu decides where the camera returns to.
            var gameMode = GameManager.GetGameState_Previous();

            // Coming from normal play, the camera goes to the level's spawn view, unless the level
            // asks for its exact position or the player is in a portal. Every other case returns
            // the camera to the pose saved in Open.
            if (gameMode == GameState.playing && !LevelImproved.current.useExactPositionForOptionsMenu && !PlayerMotorBest.InPortal) {
                position = LevelImproved.current.GetCameraPosition_Spawn;
                rotation = LevelImproved.current.GetCameraRotation_Spawn;
            }
            else {
                position = instance.prevPosition;
                rotation = instance.prevRotation;
            }
            CameraFollow.SetPosition(position, true);
            CameraFollow.SetRotation(rotation, true);

            instance.defaultWorldDisplay.DisplayOptionsScreen(false);

            // All levels are re-rendered once for each requested refresh.
            if (shouldRefreshSigns) {
                LevelImproved.RenderAll();
                shouldRefreshSigns = false;
            }
            isOpen = false;
            closeMenu = false;
            // Camera control, clipping plane, cursor and game state are restored later by
            // UpdateMenu, once the camera reaches its target.
            closing = true;
        }

        public void Quit()
        {
            print("Quit");
            Application.Quit();
        }

        public void Resume()
        {
            // Only flags the request. UpdateMenu performs the close on its next call.
            closeMenu = true;
        }

        public static void UpdateMenu()
        {
            // Nothing happens while a level has failed, and that includes finishing a close.
            if (GameManager.GetGameState() == GameState.failedLevel)
                return;

            if (instance.closing) {
                // The close completes only when the camera is within 0.05 of its target. Until
                // then, each call stops here and menu input is ignored.
                if (CameraFollow.instance.IsAtTarget(0.05f)) {
                    CameraFollow.Interactable = true;
                    CameraFollow.NearClippingPlane = instance.prevClippingPlane;
                    Cursor3D.instance.SetMode(instance.prevCursorMode);
                    GameManager.SetGameState(GameState.previous);
                    // Movement is disabled again only if it was disabled before the menu opened.
                    if(instance.wasPlayerDisabled) {
                        PlayerMotorBest.DisableMovement(true);
                    }
                    instance.closing = false;
                }
            }
            else if (!isDisabled) {
                // The button or a Resume request toggles the menu. Opening it also refreshes the
                // resolution list for the current screen mode.
                if (InputManager.GetButtonDown("Options Menu") || instance.closeMenu) {
                    if (instance.isOpen)
                        instance.Close();
                    else {
                        instance.Open();
                        instance.UpdateResolutionList(Screen.fullScreen);
                    }
                }
            }
        }

        public void OnApplicationQuit()
        {
            // Settings are written to PlayerPrefs when the application quits.
            SaveOptions();
        }
    }
}
