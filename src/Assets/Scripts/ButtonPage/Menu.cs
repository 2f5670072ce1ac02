/*
 * A base panel that shows or hides its CanvasGroup. In Awake every Menu adds itself to a static
 * list, so UpdateValuesAllMenus can call each one's overridable UpdateValues.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlriVex
{
	public class Menu : MonoBehaviour {

		CanvasGroup canvasGroup;

		bool isOpen;

		static List<Menu> menus = new List<Menu> ();

		public bool IsOpen {
			get {
				return isOpen;
			}
		}

		public static void UpdateValuesAllMenus()
		{
			for (int i = 0; i < menus.Count; i++) 
			{
				menus [i].UpdateValues ();
			}
		}

		public virtual void UpdateValues()
		{

		}

		void Awake()
		{
			// A CanvasGroup is needed on the same object, because OpenMenu sets its alpha,
			// interactable and raycast blocking together.
			canvasGroup = GetComponent<CanvasGroup> ();
			isOpen = false;

			menus.Add (this);
		}

		public virtual void OpenMenu(bool value)
		{
			isOpen = value;

			if (isOpen) {
				canvasGroup.alpha = 1;
			} 
			else 
			{
				canvasGroup.alpha = 0;
			}

			canvasGroup.interactable = value;
			canvasGroup.blocksRaycasts = value;
		}

		public void ToggleOpenMenu()
		{
			OpenMenu (!IsOpen);
		}
	}
}
