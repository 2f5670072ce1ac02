// Stand-in for Rewired (Guavaman Enterprises' input system for Unity). Not Rewired's code.
// Players read their actions from the host's input (Host.Actions / Host.PrevActions by action
// name: button = value > 0, negative button = value < 0) and from the custom controllers added
// to them. Which action a custom controller's button drives is Rewired editor data: the host
// registers it in ReInput.customControllerButtons (element i = action name of button i, a leading
// '-' for the action's negative side).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        public static event Action InputSourceUpdateEvent;

        public static readonly PlayerHelper players = new PlayerHelper();
        public static readonly ControllerHelper controllers = new ControllerHelper();
        public static readonly Dictionary<int, string[]> customControllerButtons = new Dictionary<int, string[]>();

        private static readonly List<CustomController> customControllers = new List<CustomController>();

        // Called by the host's frame loop once per frame before the game reads input.
        internal static void RaiseInputSourceUpdate()
        {
            foreach (CustomController c in customControllers)
                c.prev = new Dictionary<int, bool>(c.now);
            if (InputSourceUpdateEvent != null)
                InputSourceUpdateEvent();
        }

        // A fresh input system for the next run in the same process (tests).
        internal static void Reset()
        {
            InputSourceUpdateEvent = null;
            players.byId.Clear();
            customControllers.Clear();
        }

        public sealed class PlayerHelper
        {
            internal readonly Dictionary<int, Player> byId = new Dictionary<int, Player>();

            public Player GetPlayer(int playerId)
            {
                Player p;
                if (!byId.TryGetValue(playerId, out p))
                    byId[playerId] = p = new Player();
                return p;
            }
        }

        public sealed class ControllerHelper
        {
            public CustomController CreateCustomController(int customControllerId)
            {
                string[] map;
                customControllerButtons.TryGetValue(customControllerId, out map);
                CustomController c = new CustomController(map ?? new string[0]);
                customControllers.Add(c);
                return c;
            }
        }
    }

    public abstract class Controller { }

    public sealed class CustomController : Controller
    {
        internal readonly string[] buttons;
        internal Dictionary<int, bool> now = new Dictionary<int, bool>();
        internal Dictionary<int, bool> prev = new Dictionary<int, bool>();

        internal CustomController(string[] buttons) { this.buttons = buttons; }

        public void SetButtonValue(int index, bool value) { now[index] = value; }

        internal float Value(string action, bool previous)
        {
            Dictionary<int, bool> values = previous ? prev : now;
            float v = 0;
            for (int i = 0; i < buttons.Length; i++)
            {
                bool down;
                if (values.TryGetValue(i, out down) && down && buttons[i].TrimStart('-') == action)
                    v += buttons[i].StartsWith("-") ? -1 : 1;
            }
            return v;
        }
    }

    public class Player
    {
        public readonly ControllerHelper controllers = new ControllerHelper();

        internal Player() { }

        public bool GetButton(string actionName) { return Value(actionName, false) > 0; }
        public bool GetButtonDown(string actionName) { return Value(actionName, false) > 0 && !(Value(actionName, true) > 0); }
        public bool GetButtonUp(string actionName) { return !(Value(actionName, false) > 0) && Value(actionName, true) > 0; }
        public bool GetNegativeButton(string actionName) { return Value(actionName, false) < 0; }
        public bool GetNegativeButtonDown(string actionName) { return Value(actionName, false) < 0 && !(Value(actionName, true) < 0); }
        public bool GetNegativeButtonUp(string actionName) { return !(Value(actionName, false) < 0) && Value(actionName, true) < 0; }
        public float GetAxis(string actionName) { return Value(actionName, false); }
        /// <summary>
        /// This returns the same value as GetAxis, while in Rewired GetAxis applies the action's
        /// Input Behavior (such as digital axis simulation) and GetAxisRaw leaves it out.
        /// </summary>
        public float GetAxisRaw(string actionName) { return Value(actionName, false); }

        public bool GetAnyButtonDown() { return Any(GetButtonDown); }
        public bool GetAnyButtonUp() { return Any(GetButtonUp); }
        public bool GetAnyNegativeButtonDown() { return Any(GetNegativeButtonDown); }
        public bool GetAnyNegativeButtonUp() { return Any(GetNegativeButtonUp); }

        private float Value(string action, bool previous)
        {
            if (!controllers.maps.AnyEnabled)
                return 0;
            float v;
            (previous ? Host.PrevActions : Host.Actions).TryGetValue(action, out v);
            foreach (CustomController c in controllers.added)
            {
                float cv = c.Value(action, previous);
                if (Math.Abs(cv) > Math.Abs(v))
                    v = cv;
            }
            return v;
        }

        private bool Any(Func<string, bool> test)
        {
            List<string> names = new List<string>(Host.Actions.Keys);
            names.AddRange(Host.PrevActions.Keys);
            foreach (CustomController c in controllers.added)
                foreach (string b in c.buttons)
                    names.Add(b.TrimStart('-'));
            foreach (string n in names)
                if (test(n))
                    return true;
            return false;
        }

        public sealed class ControllerHelper
        {
            public readonly MapHelper maps = new MapHelper();
            internal readonly List<CustomController> added = new List<CustomController>();

            /// <summary>
            /// removeFromOtherPlayers is ignored, so one custom controller can stay on several
            /// players at once, while Rewired takes it off the other players when the argument is
            /// true.
            /// </summary>
            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                CustomController c = controller as CustomController;
                if (c != null && !added.Contains(c))
                    added.Add(c);
            }

            public sealed class MapHelper
            {
                // Map categories that differ from the "all" state.
                private bool all = true;
                private readonly HashSet<string> except = new HashSet<string>();

                /// <summary>
                /// When any category is enabled, every action is read, whatever its category, while
                /// Rewired reads an action only through the controller maps that are enabled.
                /// </summary>
                internal bool AnyEnabled { get { return all || except.Count > 0; } }

                public void SetAllMapsEnabled(bool state)
                {
                    all = state;
                    except.Clear();
                }

                public void SetMapsEnabled(bool state, string categoryName)
                {
                    if (state == all)
                        except.Remove(categoryName);
                    else
                        except.Add(categoryName);
                }
            }
        }
    }
}
