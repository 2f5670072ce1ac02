/*
 * Runs a typed command console inside the game. On start it hides itself and, if cacheOnStart is
 * set, uses reflection to gather every public static method in the AlriVex namespace's classes
 * that carries a ConsoleCommand attribute into a name-to-method table. Update opens or closes the
 * panel on the Console Menu button and Tab-completes names from that table. SubmitCommand passes
 * each line to HandleCommand, which splits it on spaces, finds the method case-insensitively,
 * converts the arguments and invokes it. The typed line, any errors and any return value are each
 * added as a cloned Text row.
 */
using Rewired;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AlriVex
{
	public class InGameConsole : MonoBehaviour
	{
		/// <summary>
		/// Set in Start and read by the static commands, so Help and Clear act on whichever console
		/// started last, and fall back or do nothing before any Start.
		/// </summary>
		private static InGameConsole instance;

		private List<string> consoleLog = new List<string>();

		public EventSystem eventSystem;

		public bool consoleEnabled;

		public CanvasGroup canvas;

		public InputField inputText;

		public GameObject consoleMessageTemplate;

		/// <summary>
		/// Text rows created by AddToLog, in creation order. Clear destroys their GameObjects and
		/// empties this list.
		/// </summary>
		public List<Text> consoleMessages;

		// When set, the console only opens while C and N are held
		public bool shouldBeHidden;

		// Scans the code for functions marked with [ConsoleCommand()]
		public bool cacheOnStart;
		/// <summary>
		/// Keyed by the ConsoleCommand name and null until CacheCommandMethods runs. Two commands
		/// with the same name make Dictionary.Add throw while caching.
		/// </summary>
		private Dictionary<string, MethodInfo> commandMethods;

		public Camera cam;

		public Rect pixelRect;

		private void Start()
		{
			instance = this;
			// It creates a fake event right off the bat. Disable the console on start so we don't trip any buttons
			ConsoleEnabled(false);
			if (cacheOnStart)
			{
				CacheCommandMethods();
			}
		}

		private void CacheCommandMethods()
		{
			// Only classes whose namespace is exactly AlriVex are scanned, so a nested namespace
			// such as AlriVex.UI does not match.
			Type[] arrT = Assembly.GetExecutingAssembly().GetTypes().Where((Type t) => { return t.Namespace == "AlriVex" && t.IsClass; }).ToArray();
			commandMethods = new Dictionary<string, MethodInfo>();
			for (int i = 0; i < arrT.Length; i++)
			{
				// GetMethods with no binding flags returns public members only, so a private
				// method with the attribute is never registered.
				MethodInfo[] arrM = arrT[i].GetMethods().Where((MethodInfo t) => { return t.IsStatic && Attribute.IsDefined(t, typeof(ConsoleCommand)); }).ToArray();
				for (int j = 0; j < arrM.Length; j++)
				{
					// The attribute's Name, not the C# method name, becomes the command key.
					commandMethods.Add(arrM[j].GetCustomAttributes(false).OfType<ConsoleCommand>().First().Name, arrM[j]);
				}
			}
		}

		[ConsoleCommand("Help")]
		public static string Help()
		{
			if (instance)
			{
				// Builds one line per command: key, return type, description, then each parameter
				// type, all separated by four spaces. For example: Echo    System.String
				// description    System.String.
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, MethodInfo> kp in instance.commandMethods)
				{
					sb.Append(kp.Key);
					sb.Append("    ");
					sb.Append(kp.Value.ReturnType);
					sb.Append("    ");
					sb.Append(kp.Value.GetCustomAttributes(false).OfType<ConsoleCommand>().First().Description);
					ParameterInfo[] p = kp.Value.GetParameters();
					for (int i = 0; i < p.Length; i++)
					{
						sb.Append("    ");
						sb.Append(p[i].ParameterType);
					}
					sb.Append("\r\n");
				}
				return sb.ToString();
			}
			return "No instance available";
		}

		[ConsoleCommand("Clear")]
		public static void Clear()
		{
			if (instance)
			{
				// Destroy is deferred to the end of the frame, but the list is emptied at once, so
				// later AddToLog calls start a fresh list.
				int len = instance.consoleMessages.Count;
				for (int i = 0; i < len; i++)
				{
					Destroy(instance.consoleMessages[i].gameObject);
				}
				instance.consoleMessages.Clear();
			}
		}

		[ConsoleCommand("Echo")]
		public static string Echo(string youSaid)
		{
			return youSaid;
		}

		/// <summary>
		/// Shows or hides the panel through the CanvasGroup, which also stops the hidden panel from
		/// taking input. Opening sets the consoleMenu state and focuses an empty field. Closing
		/// restores the previous state only while the state is still consoleMenu, so a state set
		/// elsewhere while the console was open is kept.
		/// </summary>
		private void ConsoleEnabled(bool value)
		{
			consoleEnabled = value;
			canvas.alpha = value ? 1 : 0;
			canvas.interactable = value;
			canvas.blocksRaycasts = value;
			if (consoleEnabled)
			{
				GameManager.SetGameState(GameState.consoleMenu);
				FocusInput();
				inputText.text = string.Empty;
			}
			else
			{
				GameState gameState = GameManager.GetGameState();
				if (gameState == GameState.consoleMenu)
				{
					GameManager.SetGameState(GameState.previous);
				}
			}
		}

		private void Update()
		{
			if (InputManager.GetButtonDown("Console Menu"))
			{
				// In demo mode C must also be held, and with shouldBeHidden set both C and N must
				// be held. Each qualifying press flips the console between open and closed.
				if (!ContentManager.IsDemoMode || (ContentManager.IsDemoMode && InputManager.GetKey(KeyCode.C)))
				{
					if (!shouldBeHidden || (shouldBeHidden && InputManager.GetKey(KeyCode.C) && InputManager.GetKey(KeyCode.N)))
					{
						ConsoleEnabled(!consoleEnabled);
                    }
                }
            }
			if (consoleEnabled && Input.GetKeyDown(KeyCode.Tab))
			{
				// Tab replaces the whole input with the first matching command name and moves the
				// caret to the end. With no match the text is left as typed.
				string s = AutoCompleteCommand(inputText.text);
				if (!string.IsNullOrEmpty(s))
				{
					inputText.text = s;
					inputText.MoveTextEnd(true);
				}
			}
		}

		public void SubmitCommand(string text)
		{
			// The field is cleared and refocused after each command so the next one can be typed
			// straight away.
			HandleCommand(text);
			inputText.text = string.Empty;
			FocusInput();
		}

		private void FocusInput()
		{
			// Skipped while the EventSystem is already in the middle of a selection, when
			// SetSelectedGameObject must not be called.
			if (!eventSystem.alreadySelecting)
			{
				eventSystem.SetSelectedGameObject(inputText.gameObject);
				inputText.OnPointerClick(new PointerEventData(eventSystem));
			}
		}

		/// <summary>
		/// Clones the template and parents the clone beside it, so each message becomes a new Text
		/// row under the template's parent.
		/// </summary>
		private void AddToLog(string message)
		{
			GameObject newMessage = Instantiate(consoleMessageTemplate.gameObject) as GameObject;
			newMessage.SetActive(true);
			newMessage.transform.SetParent(consoleMessageTemplate.transform.parent);
			Text messageText = newMessage.GetComponent<Text>();
			messageText.text = message;
			consoleMessages.Add(messageText);
		}

		/// <summary>
		/// Only keys longer than the typed text are considered, which also keeps Substring within
		/// range. A key matches if its lower-cased form contains the text, or if its prefix matches
		/// case-insensitively. The first match in the dictionary's enumeration order wins.
		/// </summary>
		private string AutoCompleteCommand(string command)
		{
			foreach (string key in commandMethods.Keys)
			{
				// To prevent exceptions, check key length and command length
				if (key.Length > command.Length)
				{
					if (key.ToLower().Contains(command))
					{
						return key;
					}
					string subString = key.Substring(0, command.Length);
					if (subString.ToLower() == command.ToLower())
					{
						return key;
					}
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// A linear, case-insensitive scan, so "help" and "HELP" both reach the Help command.
		/// Returns null when nothing matches.
		/// </summary>
		private MethodInfo GetCommand(string commandName)
		{
			foreach(KeyValuePair<string, MethodInfo> kp in commandMethods)
			{
				if (kp.Key.ToLower() == commandName.ToLower())
				{
					return kp.Value;
				}
			}
			return null;
		}

		private void HandleCommand(string command)
		{
			AddToLog("Command: " + command);
			if (string.IsNullOrEmpty(command))
			{
				AddToLog("Command invalid : empty");
				return;
			}
			// Empty entries are dropped, so runs of spaces collapse: "echo   hi" gives ["echo",
			// "hi"]. A line of only spaces ends up empty and is rejected.
			string[] splitCommand = command.Split(new char[1] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
			if (splitCommand.Length == 0)
			{
				AddToLog("Command invalid : empty");
				return;
			}
			MethodInfo mi = GetCommand(splitCommand[0]);
			if (mi == null)
			{
				AddToLog("Command invalid : not found");
				return;
			}
			consoleLog.Add("> " + mi.Name);
			ParameterInfo[] pi = mi.GetParameters();
			// The number of params needs to match the user input
			if (pi.Length != splitCommand.Length - 1)
			{
				// Arguments cannot contain spaces: "Echo hello world" yields two arguments and
				// fails against Echo's single parameter.
				AddToLog("Command invalid : Wrong number of arguments \nNeed " + pi.Length + " arguments");
				return;
			}
			List<object> finalParams = new List<object>();
			for (int i = 0; i < pi.Length; i++)
			{
				// Each argument goes through its parameter type's TypeConverter with the invariant
				// culture, so "1.5" reads as a float in any locale. One failed conversion stops
				// the command before anything is invoked.
				TypeConverter tc = TypeDescriptor.GetConverter(pi[i].ParameterType);
				try
				{
					// Try set value according to param data type
					finalParams.Add(tc.ConvertFromInvariantString(splitCommand[i + 1]));
				}
				catch
				{
					AddToLog("Argument type is invalid : need " + pi[i].ParameterType);
					return;
				}
			}
			// The returned object is used for Help();
			object objReturn = mi.Invoke(null, finalParams.ToArray());
			if (objReturn != null)
			{
				// Void commands return null, so they log nothing beyond the "Command:" line.
				AddToLog(objReturn.ToString());
			}
		}
	}
}
