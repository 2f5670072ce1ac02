/*
 * Finds the GameObjects carrying tagToUse and lists their names in a ScrollList. Picking a name
 * flips the active state of the matching objects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlriVex
{
	public class OptimizingUtil : MonoBehaviour
	{
		public GameObject[] groups;
		public ScrollList uiList;
		public string tagToUse = "OptimizeUtil";

		public void UpdateList()
		{
			// FindGameObjectsWithTag returns active objects only.
			groups = GameObject.FindGameObjectsWithTag(tagToUse);
			List<string> objectNames = new List<string>();
			for (int i = 0; i < groups.Length; i++)
			{
				objectNames.Add(groups[i].name);
			}
			uiList.PopulateList(objectNames, EnableGroup);
			uiList.EnableGroup(true);
		}

		public void EnableGroup(string name)
		{
			for (int i = 0; i < groups.Length; i++)
			{
				GameObject o = groups[i];
				// Objects that share a name are toggled together.
				if (o.name == name)
				{
					o.SetActive(!o.activeSelf);
				}
			}
		}
	}
}
