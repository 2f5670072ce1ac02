/*
 * A rotatable prop that shows one sprite from a fixed array, chosen by the saved index. Init
 * resets to the first sprite and EntityStart reapplies the loaded index. GetSpriteList returns
 * sprite names in array order, so list positions match index values.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlriVex
{
	public class Icon : Prop
	{
		[SaveField(10, "I")]
		public int index;
		public SpriteRenderer spriteRenderer;
		public Sprite[] sprites;

		public override bool CanRotate()
		{
			return true;
		}

		public override void Init()
		{
			index = 0;
			UpdateSprite();
		}

		public List<string> GetSpriteList()
		{
			List<string> spriteNames = new List<string>();
			for (int i = 0; i < sprites.Length; i++)
			{
				spriteNames.Add(sprites[i].name);
			}
			return spriteNames;
		}

		public override void EntityStart()
		{
			base.EntityStart();
			UpdateSprite();
		}

		public void UpdateSprite()
		{
			spriteRenderer.sprite = sprites[index];
		}
	}
}
