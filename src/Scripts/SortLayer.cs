/*
 * On Awake, copies sortingLayer onto the sortingLayerID of this object's SpriteRenderer or
 * MeshRenderer, picked by rendererTypeInUse.
 */
using UnityEngine;

namespace AlriVex
{
	public class SortLayer : MonoBehaviour {
		public enum RendererType { meshRenderer, sprite }
		/// <summary>
		/// Assigned to sortingLayerID unchanged, so it is read as a sorting layer's ID rather than
		/// its position in the layer list.
		/// </summary>
		public int sortingLayer;
		public RendererType rendererTypeInUse;

		private void Awake () {
			switch ( rendererTypeInUse ) {
			case RendererType.sprite:
				var spriteRenderer = GetComponent <SpriteRenderer> ();
				spriteRenderer.sortingLayerID = sortingLayer;
				break;
			case RendererType.meshRenderer:
				var meshRenderer = GetComponent <MeshRenderer> ();
				meshRenderer.sortingLayerID = sortingLayer;
				break;
			}
		}
	}
}
