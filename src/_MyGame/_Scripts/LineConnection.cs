/*
 * Draws connection lines between pairs of transforms, using LineVisual children. Each enabled
 * instance registers itself in the static LCs list, so the static helpers can enable, reposition
 * or restyle all lines at once. SetLines rebuilds an instance's lines from a flat array of start
 * and end pairs. It reuses existing LineVisual objects before creating new ones and destroys any
 * left over.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlriVex
{
	public class LineConnection : MonoBehaviour
	{
		public static List<LineConnection> LCs = new List<LineConnection>();
		public bool animateMat;
		public List<LineVisual> lines = new List<LineVisual>();
		private float lineWidth = 0.015000001f;

		public void OnEnable()
		{
			LCs.Add(this);
		}

		public void OnDisable()
		{
			LCs.Remove(this);
		}

		public static void EnableLines(bool enable)
		{
			for (int i = 0; i < LCs.Count; i++)
			{
				LCs[i].EnableLine(enable);
			}
		}

		public static void UpdateLinePositions()
		{
			for (int i = 0; i < LCs.Count; i++)
			{
				LCs[i].UpdatePosition();
			}
		}

		public static void UpdateLineMaterials()
		{
			for (int i = 0; i < LCs.Count; i++)
			{
				LCs[i].UpdateMaterial();
			}
		}

		public void EnableLine(bool value)
		{
			for (int i = 0; i < lines.Count; i++)
			{
				lines[i].VisualEnabled = value;
			}
		}

		public void UpdatePosition()
		{
			for (int i = 0; i < lines.Count; i++)
			{
				lines[i].UpdatePosition();
			}
		}

		public void UpdateMaterial()
		{
			for (int i = 0; i < lines.Count; i++)
			{
				lines[i].UpdateMaterial();
			}
		}

		public void SetLines(Transform[] points, bool enable, Color lineColor)
		{
			// An odd count cannot form pairs, so nothing changes and the existing lines stay.
			if (points.Length % 2 != 0)
			{
				Debug.LogWarning("Uneven number of points for line connection list");
				return;
			}
			List<LineVisual> spareLines = new List<LineVisual>(lines);
			lines.Clear();
			for (int i = 0; i < points.Length; i += 2)
			{
				LineVisual lineVisual;
				if (spareLines.Count > 0)
				{
					// Lines are reused from the end of the old list; e.g. three old lines and two
					// pairs reuse two and destroy the third.
					lineVisual = spareLines[spareLines.Count - 1];
					spareLines.RemoveAt(spareLines.Count - 1);
				}
				else
				{
					GameObject lineObject = new GameObject("Line");
					lineObject.transform.SetParent(base.transform);
					lineVisual = lineObject.AddComponent<LineVisual>();
				}
				lineVisual.Set(points[i], points[i + 1], animateMat, lineWidth, lineColor);
				lineVisual.VisualEnabled = enable;
				lines.Add(lineVisual);
			}
			for (int j = 0; j < spareLines.Count; j++)
			{
				Object.Destroy(spareLines[j].gameObject);
			}
		}

		/// <summary>
		/// Skips a pair with a missing end and, unlike SetLines, only appends.
		/// </summary>
		private void AddLine(Transform A, Transform B, bool enable, Color lineColor)
		{
			if (A != null && B != null)
			{
				GameObject lineObject = new GameObject("Line");
				lineObject.transform.SetParent(base.transform);
				LineVisual lineVisual = lineObject.AddComponent<LineVisual>();
				lineVisual.Set(A, B, animateMat, lineWidth, lineColor);
				lineVisual.VisualEnabled = enable;
				lines.Add(lineVisual);
			}
		}

		public void Clear()
		{
			// Unregisters from LCs and hides the lines but keeps the LineVisual objects, so a
			// later SetLines can reuse them.
			LCs.Remove(this);
			EnableLine(false);
		}
	}
}
