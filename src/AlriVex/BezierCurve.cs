using System;
using UnityEngine;

namespace AlriVex
{
	// One cubic curve; its points and GetPoint are in the same space.
	[Serializable]
	public class BezierCurve
	{
		public Vector3[] points = new Vector3[4];

		public Vector3 GetPoint(float t)
		{
			return GetPoint(points[0], points[1], points[2], points[3], t);
		}

		public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
		{
			// t outside 0..1 is clamped, so GetPoint(1.5f) returns p3 and GetPoint(-1f) returns
			// p0.
			t = Mathf.Clamp01(t);
			float u = 1f - t;
			return p0 * (u * u * u) + p1 * (3f * u * u * t) + p2 * (3f * u * t * t) + p3 * (t * t * t);
		}
	}
}
