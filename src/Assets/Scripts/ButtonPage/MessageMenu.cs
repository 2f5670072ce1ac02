/*
 * Shows text in the single menu instance set by the constructor, opening the menu if needed, and
 * closes it duration seconds later through Invoke.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AlriVex
{
	public class MessageMenu : Menu {

		public Text text;

		static MessageMenu instance;

		public MessageMenu()
		{
			instance = this;
		}

		static public void DisplayMessage( string value, int duration ) 
		{
			if (!instance.IsOpen) 
			{
				instance.OpenMenu (true);
			}

			instance.text.text = value;

			instance.Invoke ("CloseMessage", duration);
		}

		void CloseMessage()
		{
			OpenMenu (false);
		}
	}
}
