using UnityEngine;

namespace AlriVex
{
    /// <summary>
    /// This will output messages to screen to let user know what is going on
    /// 
    /// sample use:
    /// 
    /// Console.DisplayConsoleMessage("Problem with Saving", 2);
    /// Console.DisplayConsoleMessage("Progress Saved", 2);
    /// </summary>

    public class Console : MyEditorGUI
    {
        /// <summary>
        /// Shown by GUIContents on every GUI pass; cleared by the ClearConsoleMessage timer or when
        /// a prompt is answered.
        /// </summary>
        static string consoleMessage = string.Empty;

        public enum Prompt { none, yesNo, text }
        static Prompt prompt = Prompt.none;

        static bool changed = false;
        static string response = string.Empty;

        const int MAX_TEXT_LENGTH = 20;
        const int MIN_TEXT_LENGTH = 3;

        /// <summary>
        /// Set in Start, so DisplayConsoleMessage needs Start to have run on some Console first or
        /// it has no instance to schedule on.
        /// </summary>
        static Console instance;
        // Use this for initialization
        void Start()
        {
            instance = this;
        }

        public static void DisplayConsoleMessage(string message, int duration)
        {
            consoleMessage = message;

            // Cancelling first restarts the timer, so an earlier pending clear cannot wipe this
            // newer message early. Duration is in seconds.
            instance.CancelInvoke("ClearConsoleMessage");
            instance.Invoke("ClearConsoleMessage", duration);
        }

        void ClearConsoleMessage()
        {
            consoleMessage = string.Empty;
        }

        /// <summary>
        /// Meant to be polled until it returns non-empty text. It returns the accepted text once,
        /// then resets the prompt state for the next query.
        /// </summary>
        public static string GetTextResponse(string message)
        {
            /* if our prompt isn't set, then we're starting a new query, so clear state*/
            /* we check this so that if user presses more than one at a time, we don't keep*/
            /* reseting everything and will finish the checks*/
            if (prompt != Prompt.text)
            {
                consoleMessage = message;
                prompt = Prompt.text;
            }

            string output = string.Empty;
            /* do we have an answer yet?*/
            if (changed)
            {
                /* then return that answer*/
                output = response;

                /* and reset ourself to get ready for another comman dwe can handle*/
                consoleMessage = string.Empty;
                prompt = Prompt.none;
                changed = false;
                response = string.Empty;
            }

            /* either returning an answer, or nothing yet*/
            return output;
        }

        /// <summary>
        /// Polled like GetTextResponse. It returns "yes" or "no" once after a button press, then
        /// resets.
        /// </summary>
        public static string GetUsersAnswer(string message)
        {
            /* if our prompt isn't set, then we're starting a new query, so clear state*/
            /* we check this so that if user presses more than one at a time, we don't keep*/
            /* reseting everything and will finish the checks*/
            if (prompt != Prompt.yesNo)
            {
                consoleMessage = message;
                prompt = Prompt.yesNo;
            }

            /* assume no changes to response*/
            string output = response;
            /* do we have an answer yet?*/
            if (changed)
            {
                /* and reset ourself to get ready for another comman dwe can handle*/
                consoleMessage = string.Empty;
                prompt = Prompt.none;
                changed = false;
                response = string.Empty;
            }

            /* either returning an answer, or nothing yet*/
            return output;
        }
        /// <summary>
        /// Called from MyEditorGUI.DisplayEditorGUIs inside a GUI pass, so the button checks below
        /// only see clicks there.
        /// </summary>
        public override void GUIContents()
        {
            // The strip sits along the bottom of the screen, sized from screen height. On
            // 1920x1080: x 806.4, y 1026, w 540, h 54. The Box and Label use coordinates local to
            // this group.
            GUI.BeginGroup(new Rect(
                scw * 0.42f,
                sch - sch * 0.05f,
                sch * 0.5f,
                sch * 0.05f));

            GUI.Box(new Rect(
                0,
                0,
                sch * 0.5f,
                sch * 0.05f),
                string.Empty);

            GUI.Label(new Rect(
                0,
                0,
                sch * 0.5f,
                sch * 0.05f),
                consoleMessage);

            GUI.EndGroup();

            if (prompt == Prompt.text)
            {
                // Centred horizontally: x = scw/2 - sch*0.2 and width sch*0.4. Typing is capped at
                // MAX_TEXT_LENGTH characters.
                response = GUI.TextField(new Rect(
                    scw * 0.5f -        sch * 0.2f,
                    sch * 0.5f,
                    sch * 0.4f,
                    sch * 0.05f),
                    response,
                    MAX_TEXT_LENGTH);

                if (GUI.Button(new Rect(
                    scw * 0.5f - sch * 0.2f,
                     sch * 0.55f,
                    sch * 0.2f,
                    sch * 0.05f), "CREATE"))
                {
                    string trimmed = response.Replace("\r", string.Empty).Trim();
                    // Strictly greater, so at least 4 characters are needed. "abc" is ignored and
                    // the prompt stays open.
                    if (trimmed.Length > MIN_TEXT_LENGTH)
                    {
                        response = trimmed;
                        changed = true;
                    }
                }
                if (GUI.Button(new Rect(
                   scw * 0.5f,
                    sch * 0.55f,
                   sch * 0.2f,
                   sch * 0.05f), "Cancel"))
                {
                    // A caller that keeps polling GetTextResponse after this reopens the prompt,
                    // since prompt is no longer text.
                    prompt = Prompt.none;
                    changed = false;
                }
            }

            if (prompt == Prompt.yesNo)
            {
                if (GUI.Button(new Rect(
                  scw * 0.5f - sch * 0.1f,
                    sch * 0.5f,
                   sch * 0.1f,
                   sch * 0.05f), "YES"))
                {
                    response = "yes";
                    changed = true;
                }
                if (GUI.Button(new Rect(
                     scw * 0.5f,
                    sch * 0.5f,
                   sch * 0.1f,
                   sch * 0.05f), "NO"))
                {
                    response = "no";
                    changed = true;
                }
            }
        }
    }
}
