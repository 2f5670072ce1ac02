/*
 * Plain class with only an empty constructor and no state.
 */
using UnityEngine;

namespace AlriVex
{
	public class TextureWriter 
	{
		public TextureWriter ()
		{
		}
	}
}
