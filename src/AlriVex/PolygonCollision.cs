/*
 * Tests two polygons for overlap with the separating axis theorem. Every edge normal of both
 * polygons serves as an axis, and both shapes are projected onto it; a gap on any axis proves
 * there is no overlap. Collision also sweeps A by a velocity to report whether the pair will
 * overlap after moving, plus the smallest push that separates them.
 */
using UnityEngine;

namespace AlriVex
{
	public static class PolygonCollision
	{
		public struct PolygonCollisionResult
		{
			public bool WillIntersect;
			public bool Intersect;
			public Vector2 MinimumTranslationVector;
		}

		/// <summary>
		/// Returns the range of dot products of the points with the axis through min and max.
		/// </summary>
		public static void ProjectPolygon(Vector2 axis, Polygon polygon, ref float min, ref float max)
		{
			float dotProduct = Vector2.Dot(axis, polygon.points[0]);
			min = dotProduct;
			max = dotProduct;
			for (int i = 0; i < polygon.points.Count; i++)
			{
				dotProduct = Vector2.Dot(polygon.points[i], axis);
				if (dotProduct < min)
				{
					min = dotProduct;
				}
				else
				{
					if (dotProduct > max)
					{
						max = dotProduct;
					}
				}
			}
		}

		/// <summary>
		/// The gap between two intervals: positive when apart, negative when overlapping. A=[0,2]
		/// and B=[3,5] give 3-2=1, while A=[0,4] and B=[3,5] give 3-4=-1.
		/// </summary>
		public static float IntervalDistance(float minA, float maxA, float minB, float maxB)
		{
			if (minA < minB)
			{
				return minB - maxA;
			}
			else
			{
				return minA - maxB;
			}
		}

		public static PolygonCollisionResult Collision(Polygon polygonA, Polygon polygonB, Vector2 velocity)
		{
			PolygonCollisionResult r = new PolygonCollisionResult();
			r.Intersect = true;
			r.WillIntersect = true;

			int edgeCountA = polygonA.points.Count;
			int edgeCountB = polygonB.points.Count;
			float minIntervalDistance = float.PositiveInfinity;
			Vector2 translationAxis = new Vector2();
			Vector2 edge;
			for (int edgeIndex = 0; edgeIndex < edgeCountA + edgeCountB; edgeIndex++)
			{
				if (edgeIndex < edgeCountA)
				{
					edge = polygonA.Normal(edgeIndex);
				}
				else
				{
					edge = polygonB.Normal(edgeIndex - edgeCountA);
				}
				Vector2 axis = edge;
				float minA = 0;
				float minB = 0;
				float maxA = 0;
				float maxB = 0;
				ProjectPolygon(axis, polygonA, ref minA, ref maxA);
				ProjectPolygon(axis, polygonB, ref minB, ref maxB);
				if (IntervalDistance(minA, maxA, minB, maxB) > 0)
				{
					r.Intersect = false;
				}
				// Widening A's interval by the velocity along this axis sweeps it: a projection of
				// -2 turns A=[0,2] into [-2,2].
				float velocityProjection = Vector2.Dot(axis, velocity);
				if (velocityProjection < 0)
				{
					minA += velocityProjection;
				}
				else
				{
					maxA += velocityProjection;
				}
				float intervalDistance = IntervalDistance(minA, maxA, minB, maxB);
				if (intervalDistance > 0)
				{
					r.WillIntersect = false;
				}
				// Once both tests fail on one axis, no other axis can change the result.
				if (!r.Intersect && !r.WillIntersect)
				{
					break;
				}
				intervalDistance = Mathf.Abs(intervalDistance);
				// The axis with the smallest overlap becomes the push direction. It is flipped to
				// point from B's centre toward A's, so the vector moves A away from B.
				if (intervalDistance < minIntervalDistance)
				{
					minIntervalDistance = intervalDistance;
					translationAxis = axis;
					Vector2 d = polygonA.Center - polygonB.Center;
					if (Vector2.Dot(d, translationAxis) < 0)
					{
						translationAxis = -translationAxis;
					}
				}
			}
			if (r.WillIntersect)
			{
				r.MinimumTranslationVector = translationAxis * minIntervalDistance;
			}
			return r;
		}
	}
}
