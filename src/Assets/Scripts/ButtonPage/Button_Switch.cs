/*
 * A two-state option control driven by UI navigation. Moving right turns it on, moving left turns
 * it off, and submit flips it. Each real change swaps the sprite and then invokes changed with the
 * new bool. Apply re-sends the current value without changing it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System;

namespace AlriVex
{
	public class Button_Switch : MonoBehaviour, IMoveHandler, ISubmitHandler, ISelectHandler, IDeselectHandler {

		[SerializeField] private bool value;

		public Image graphic;
		public Sprite onSprite;
		public Sprite offSprite;

		public bool ValueBool
		{
			get{ return value; }
			set{ this.value = value; }
		}

		/// <summary>
		/// Reading gives 1 for true and 0 for false. Writing treats only 1 as true, so 2 or -1 both
		/// give false.
		/// </summary>
		public int ValueInt
		{
			get{ return value ? 1 : 0; }
			set{ this.value = value == 1 ? true : false; }
		}

		[Serializable]
		public class EventFloat : UnityEvent <bool> { }

		public EventFloat changed;

		public Text helpText;

		// Use this for initialization
		public void Start () {

			// The ValueBool and ValueInt setters never refresh the sprite, so Start syncs it with
			// the serialized value.
			UpdateValueGraphic ();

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

		public void UpdateValueGraphic()
		{
			graphic.sprite = (value)?(onSprite):(offSprite);
		}

		public void OnMove (AxisEventData eventData)
		{
			// Keeping the old value means a right move while already on does nothing: no sprite
			// update, event or sound.
			bool prev = value;
			if( eventData.moveDir == MoveDirection.Right )
			{
				value = true;
			}
			else if( eventData.moveDir == MoveDirection.Left )
			{
				value = false;
			}

			if( prev != value )
			{
				UpdateValueGraphic ();
				if (changed != null) 
				{	
					changed.Invoke (value);
				}

				ContentManager_Audio.SetEvent("Options_Select", true);
			}
		}

		public void OnSubmit (BaseEventData eventData)
		{
			value = !value;
			UpdateValueGraphic ();
			if (changed != null) 
			{	
				changed.Invoke (value);
			}

			ContentManager_Audio.SetEvent("Options_Select", true);
		}

		public void Apply()
		{
			if (changed != null) 
			{	
				changed.Invoke (value);
			}
		}
	}
}
