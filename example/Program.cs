// The start: does Unity's part for the game — builds the scenes the game loads by name, runs frames and
// feeds input read from standard input. No game logic lives here.
using System;
using System.Globalization;
using System.IO;
using AlriVex;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Reads optional "--data DIR" and "--user DIR" pairs, starts the scenes, then answers
        /// standard input line by line until it ends. A flag needs a word after it, because the
        /// loop stops once i + 1 passes the end. So a trailing "--data" is ignored and the default
        /// path stays.
        /// </summary>
        public static int Main(string[] args)
        {
            string data = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
            string user = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AlriVex");
            for (int i = 0; i + 1 < args.Length; i++)
            {
                // Pre-incrementing i takes the next word as the value and skips it, so the value
                // is never read as a flag.
                if (args[i] == "--data") data = args[++i];
                else if (args[i] == "--user") user = args[++i];
            }
            // The log type is dropped, and every message goes to the same output as the answers
            // with a "log: " prefix.
            Host.Log = (type, message) => System.Console.WriteLine("log: " + message);
            Scenes.Start(data, user);
            string line;
            // ReadLine returns null once input ends, which ends the loop and leads to Host.Quit.
            while ((line = System.Console.ReadLine()) != null)
                foreach (string answer in Command(line.Trim())) System.Console.WriteLine(answer);
            Host.Quit();
            return 0;
        }

        // One line of the protocol; what it prints.
        public static string[] Command(string line)
        {
            // RemoveEmptyEntries drops runs of spaces, so a blank line gives no words and prints
            // nothing.
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return new string[0];
            // The words after the first are rejoined with single spaces, so "hold  Jump   0.5"
            // gives rest "Jump 0.5".
            string rest = string.Join(" ", words, 1, words.Length - 1);
            switch (words[0])
            {
                case "run":
                    // "run" alone runs one frame; a count that is not a number throws
                    // FormatException out of Command.
                    Host.Frames(words.Length > 1 ? int.Parse(words[1], CultureInfo.InvariantCulture) : 1);
                    return new string[0];
                case "hold":
                    Input(rest, true);
                    return new string[0];
                case "release":
                    Input(rest, false);
                    return new string[0];
                // The input is down for one frame and up for the next, so the game sees the press
                // and the release on separate frames.
                case "press":
                    Input(rest, true);
                    Host.Frame();
                    Input(rest, false);
                    Host.Frame();
                    return new string[0];
                case "mouse":
                    // Needs two numeric words after "mouse" (fewer throw
                    // IndexOutOfRangeException); z is always 0.
                    Host.SetMouse(new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), 0f));
                    return new string[0];
                case "click":
                    Host.Click(rest);
                    Host.Frame();
                    return new string[0];
                case "state":
                    return new[] { State() };
                default:
                    // Any other first word sends the whole trimmed line to the game's console, and
                    // its answers are printed.
                    return Scenes.Type(line);
            }
        }

        // NAME may hold spaces; a last word that is a number is the value.
        static void Input(string text, bool down)
        {
            // "Jump 0.5" gives name "Jump" and value 0.5. "Console Menu" stays whole because
            // "Menu" is not a number. "5" alone also stays whole, because space > 0 needs a name
            // before the number.
            string name = text;
            float value = 1f;
            int space = text.LastIndexOf(' ');
            if (space > 0 && float.TryParse(text.Substring(space + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
            {
                name = text.Substring(0, space);
                value = v;
            }
            // Only a single word that names a KeyCode, such as "Space", sets a key. Anything else
            // is an action: it gets its value when down and 0 when released.
            if (Enum.TryParse(name, out KeyCode key) && !name.Contains(" ")) Host.SetKey(key, down);
            else Host.SetAction(name, down ? value : 0f);
        }

        /// <summary>
        /// Each field reads "none" (area reads -1) when its object is missing; puzzle prints True
        /// or False.
        /// </summary>
        public static string State()
        {
            Prop held = Hands.GetHeldProp();
            return string.Format(CultureInfo.InvariantCulture, "state={0} area={1} level={2} sign={3} player={4} held={5} puzzle={6}",
                GameManager.instance ? GameManager.GetGameState().ToString() : "none",
                ContentManager.instance ? ContentManager.instance.area : -1,
                LevelImproved.current ? LevelImproved.current.filename : "none",
                LevelImproved.currentSignGroup ? LevelImproved.currentSignGroup.info.guid : "none",
                PlayerMotorBest.instance ? PlayerMotorBest.GetPosition3().ToString() : "none",
                held ? held.info.type.ToString() : "none",
                GameManager.instance && GameManager.GetGameState() == GameState.puzzleMode);
        }
    }
}
