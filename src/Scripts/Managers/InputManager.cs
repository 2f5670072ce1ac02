/*
 * Wraps Rewired's first player and Unity's Input class behind static methods that return false or
 * zero while input is disabled. Awake stores the single instance and looks up player 0, so every
 * static member that touches instance needs Awake to have run first. UpdateInputMode switches the
 * enabled controller maps to match the game state. Most of the Rewired button queries also return
 * false whenever TimeManager.isRenderedFrame is false.
 */
using Rewired;
using UnityEngine;

namespace AlriVex
{
    public class InputManager : MonoBehaviour
    {
        /// <summary>
        /// Checked by every key, button and axis query; when it is true they report no input.
        /// </summary>
        private bool inputDisabled;

        public static InputManager instance;
        /// <summary>
        /// Set through the ViewInputInfo console command.
        /// </summary>
        private bool viewInput;
        public Player player;

        private void Awake()
        {
            instance = this;
            player = ReInput.players.GetPlayer(0);
        }

        [ConsoleCommand("ViewInputInfo")]
        public static void ViewInputInfo(bool view)
        {
            // The null check makes the command do nothing before Awake has assigned instance.
            if (instance)
                instance.viewInput = view;
        }

        public static void UpdateInputMode()
        {
            GameState gameState = GameManager.GetGameState();

            // Every map is disabled first, so only the state's own map plus Default stay active; a
            // state not listed below leaves only Default enabled.
            instance.player.controllers.maps.SetAllMapsEnabled(false);

            if (gameState == GameState.optionsMenu)
                instance.player.controllers.maps.SetMapsEnabled(true, "OptionsMenu");

            else if (gameState == GameState.consoleMenu)
                instance.player.controllers.maps.SetMapsEnabled(true, "ConsoleMenu");

            else if (gameState == GameState.playing)
                instance.player.controllers.maps.SetMapsEnabled(true, "PlayMode");

            else if (gameState == GameState.puzzleMode)
                instance.player.controllers.maps.SetMapsEnabled(true, "PuzzleMode");

            else if (gameState == GameState.FPC)
                instance.player.controllers.maps.SetMapsEnabled(true, "FPC");
            else if (gameState == GameState.credits)
                instance.player.controllers.maps.SetMapsEnabled(true, "Credits");

            instance.player.controllers.maps.SetMapsEnabled(true, "Default");
        }

        #region Unity Input API Wrappers

        /// <summary>
        /// Forwards to the instance, so reading or writing it before Awake has assigned instance
        /// throws a NullReferenceException.
        /// </summary>
        public static bool InputDisabled
        {
            get
            {
                return instance.inputDisabled;
            }

            set
            {
                instance.inputDisabled = value;
            }
        }

        /// <summary>
        /// Reads Unity's mouse position directly and ignores inputDisabled.
        /// </summary>
        public static Vector3 mousePosition
        {
            get
            {
                return Input.mousePosition;
            }
        }

        public static bool AnyButtonDown()
        {
            if (instance.inputDisabled)
                return false;

            // Negative presses count too, so pushing an axis in its negative direction also counts
            // as a press.
            return (instance.player.GetAnyButtonDown() || instance.player.GetAnyNegativeButtonDown());
        }

        public static bool AnyButtonUp()
        {
            if (instance.inputDisabled)
                return false;

            return (instance.player.GetAnyButtonUp() || instance.player.GetAnyNegativeButtonUp());
        }

        public static bool GetButton(string buttonName)
        {
            // Returns false whenever TimeManager.isRenderedFrame is false, unlike
            // GetNegativeButton, which skips that check.
            if (!TimeManager.isRenderedFrame || instance.inputDisabled)
                return false;

            return instance.player.GetButton(buttonName);
        }

        public static bool GetNegativeButton(string buttonName)
        {
            if (instance.inputDisabled)
                return false;

            return instance.player.GetNegativeButton(buttonName);
        }

        public static bool GetButtonDown(string buttonName)
        {
            if (!TimeManager.isRenderedFrame || instance.inputDisabled)
                return false;

            return instance.player.GetButtonDown(buttonName);
        }

        public static bool GetNegativeButtonUp(string buttonName)
        {
            if (!TimeManager.isRenderedFrame || instance.inputDisabled)
                return false;

            return instance.player.GetNegativeButtonUp(buttonName);
        }

        public static bool GetNegativeButtonDown(string buttonName)
        {
            if (!TimeManager.isRenderedFrame || instance.inputDisabled)
                return false;

            return instance.player.GetNegativeButtonDown(buttonName);
        }

        public static bool GetButtonUp(string buttonName)
        {
            if (!TimeManager.isRenderedFrame || instance.inputDisabled)
                return false;

            return instance.player.GetButtonUp(buttonName);
        }

        /// <summary>
        /// Keyboard helpers read Unity's Input directly, bypassing Rewired's maps but still
        /// honouring inputDisabled.
        /// </summary>
        public static bool GetKeyDown(KeyCode key)
        {
            if (instance.inputDisabled)
                return false;

            return Input.GetKeyDown(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            if (instance.inputDisabled)
                return false;

            return Input.GetKeyUp(key);
        }

        public static bool GetKey(KeyCode key)
        {
            if (instance.inputDisabled)
                return false;

            return Input.GetKey(key);
        }

        public static float GetAxis(string axisName)
        {
            // Axes return 0 while input is disabled, the same value as a centred stick.
            if (instance.inputDisabled)
                return 0;

            return instance.player.GetAxis(axisName);
        }

        public static float GetAxisRaw(string axisName)
        {
            if (instance.inputDisabled)
                return 0;

            return instance.player.GetAxisRaw(axisName);
        }
    }

    #endregion
}
