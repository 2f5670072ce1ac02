using UnityEngine;

namespace AlriVex
{
	// Cubic curves joined end to end (3n+1 control points, in local space) between two pre-connected portals.
	public class BezierSpline : MonoBehaviour
	{
		public Portal portalA;
		public Portal portalB;
		public float speed;
		public Vector3[] points = new Vector3[4];

		public int ControlPointCount
		{
			get { return points.Length; }
		}

		public void SetControlPoint(int index, Vector3 point)
		{
			points[index] = point;
		}

		// t from 0 to 1 along the whole spline, in world space
		public Vector3 GetPoint(float t)
		{
			// Example: 7 points give 2 curves, so t = 0.75 scales to 1.5 and reads curve 1 at
			// local 0.5.
			int curveCount = (points.Length - 1) / 3;
			t = Mathf.Clamp01(t) * curveCount;
			// t = 1 would index one past the last curve, so it stays on the last curve at local 1.
			int i = t >= curveCount ? curveCount - 1 : (int)t;
			return transform.TransformPoint(BezierCurve.GetPoint(points[i * 3], points[i * 3 + 1], points[i * 3 + 2], points[i * 3 + 3], t - i));
		}

		public Portal GetOtherDoor(Portal portalX)
		{
			if (portalX == portalA) return portalB;
			else return portalA;
		}
	}
}
