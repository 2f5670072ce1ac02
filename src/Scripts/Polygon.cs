/*
 * Keeps a closed polygon's vertices as offsets from the object, draws its edges as editor gizmos,
 * and at Start shifts the vertices by the object's position so that edge normals can be read from
 * them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlriVex
{
	public class Polygon : MonoBehaviour
	{
		public List<Vector2> pointsRef;
		public List<Vector2> points;
		public Vector2 center;
		public float angle;
		public Vector2 scale;

		public Vector2 Center
		{
			get { return center; }
			set { center = value; }
		}

		// returns the inward pointing normal for the plane with start/end points from index i in the list
		public Vector2 Normal(int i)
		{
			// The last index wraps to vertex 0. Rotating dir a quarter turn gives, for the default
			// square's edge (2.5,2.5)→(2.5,-2.5), dir (0,5) and normal (-1,0), which points toward
			// its center.
			Vector2 dir;
			if (i == points.Count - 1)
				dir = points[i] - points[0];
			else
				dir = points[i] - points[i + 1];

			return new Vector2(-dir.y, dir.x).normalized;
		}

		// Use this for initialization
		void Start()
		{
			for (int i = 0; i < points.Count; ++i)
			{
				// Only x and y are added, once per Start.
				points[i] += new Vector2(transform.position.x, transform.position.y);
			}
		}

		private void Reset()
		{
			// Unity calls Reset when the component is added; the defaults form a 5×5 square about
			// the origin, listed clockwise.
			points = new List<Vector2>(4);
			points.Add(new Vector2(2.5f, 2.5f));
			points.Add(new Vector2(2.5f, -2.5f));
			points.Add(new Vector2(-2.5f, -2.5f));
			points.Add(new Vector2(-2.5f, 2.5f));


			pointsRef = new List<Vector2>(4);
			pointsRef.Add(new Vector2(2.5f, 2.5f));
			pointsRef.Add(new Vector2(2.5f, -2.5f));
			pointsRef.Add(new Vector2(-2.5f, -2.5f));
			pointsRef.Add(new Vector2(-2.5f, 2.5f));

			scale = Vector2.one;
			angle = 0;
		}

		private void OnDrawGizmos()
		{
			if (points.Count < 2)
				return;

			Vector3 pos = transform.position;

			for (int i = 0; i < points.Count; ++i)
			{
				// The last edge closes back to vertex 0.
				if (i == points.Count - 1)
					Gizmos.DrawLine(pos + new Vector3(points[i].x, points[i].y, 0.0f),
						pos + new Vector3(points[0].x, points[0].y, 0.0f));
				else
					Gizmos.DrawLine(pos + new Vector3(points[i].x, points[i].y, 0.0f),
						pos + new Vector3(points[i + 1].x, points[i + 1].y, 0.0f));
			}
		}
	}
}
