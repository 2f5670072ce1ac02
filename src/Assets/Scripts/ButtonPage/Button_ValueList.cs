/*
 * A left/right picker over a list of strings. A move shifts index by changeAmount, clamps it into
 * the list, shows the chosen string in valueText and invokes changed with the new index. Start is
 * empty, so the text refreshes only after a move.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

using System.Collections.Generic;
using System.Text;

namespace AlriVex
{
	public class Button_ValueList : MonoBehaviour, IMoveHandler, ISelectHandler, IDeselectHandler  {

		public Text valueText;
		public int index;
		public List<string> values;
		public int changeAmount = 1;

		readonly StringBuilder sb = new StringBuilder ();

		[Serializable]
		public class EventFloat : UnityEvent <int> { }

		public EventFloat changed;

		public Text helpText;

		// Use this for initialization
		public void Start () {

		}

		public void OnSelect(BaseEventData eventData)
		{
			if( helpText )
			{
				helpText.enabled = true;
			}

			ContentManager_Audio.SetEvent("Options_Select", true);
		}
		public void OnDeselect(BaseEventData eventData)
		{
			if( helpText )
			{
				helpText.enabled = false;
			}
		}

		public void UpdateValueText()
		{
			sb.Length = 0;
			sb.Append (values [index]);
			valueText.text = sb.ToString ();
		}

		public void OnMove (AxisEventData eventData)
		{
			int prev = index;
			if( eventData.moveDir == MoveDirection.Right )
			{
				index += changeAmount;
			}
			else if( eventData.moveDir == MoveDirection.Left )
			{
				index -= changeAmount;
			}

			if( prev != index )
			{
				ContentManager_Audio.SetEvent("Options_Select", true);

				// Clamping happens after the change check, so the sound and event still fire at
				// the ends. With 3 values and index 2, a right move gives 3, which differs from 2,
				// and is then clamped back to 2.
				index = Mathf.Clamp (index, 0, values.Count - 1);
				UpdateValueText ();
				if(changed != null) changed.Invoke (index);
			}

		}
	}
}
