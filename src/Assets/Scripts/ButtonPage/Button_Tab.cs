/*
 * Selecting a tab shows its own CanvasGroup page and optional images, hides those of every tab in
 * otherTabs, and shows a help text only while the tab is selected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace AlriVex
{
	public class Button_Tab : MonoBehaviour, ISelectHandler, IDeselectHandler {

		public CanvasGroup group;
		public List<Image> optionalImages;
		public List<Button_Tab> otherTabs;

		public Text helpText;

		public void OnDeselect(BaseEventData eventData)
		{
			if( helpText )
			{
				helpText.enabled = false;
			}
		}

		public void OnSelect(BaseEventData eventData)
		{
			if( helpText )
			{
				helpText.enabled = true;
			}

			SetGroup (true);
			for (int i = 0; i < otherTabs.Count; i++) 
			{
				otherTabs [i].SetGroup (false);
			}

			ContentManager_Audio.SetEvent("Options_Select", true);
		}

		public void SetGroup(bool value)
		{
			group.interactable = value;
			// A hidden page becomes transparent and non-interactive, but blocksRaycasts is left
			// unchanged.
			group.alpha = (value) ? (1) : (0);
			for (int i = 0; i < optionalImages.Count; i++) 
			{
				optionalImages [i].enabled = value;
			}
		}
	}
}
