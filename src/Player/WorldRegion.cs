/*
 * Exposes an axis-aligned rectangle of width by height centred on the object's x and y position; z
 * is ignored.
 */
using UnityEngine;

namespace AlriVex {
    public class WorldRegion : MonoBehaviour {

		public float width;
		public float height;

		public bool include;

		public Rect GetBoundingBox {
			get {
				return new Rect (new Vector2(transform.position.x - (width / 2), transform.position.y - (height / 2)), new Vector2(width, height));

			}
		}
	}
}
