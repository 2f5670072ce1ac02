/*
 * A component holding one bool, set in the inspector or by SetValue and read through Value.
 */
using UnityEngine;

namespace AlriVex
{
	public class ConditionalValue : MonoBehaviour
	{
		[SerializeField]
		private bool value;

		public bool Value
		{
			get { return value; }
		}

		public void SetValue(bool value)
		{
			this.value = value;
		}
	}
}
