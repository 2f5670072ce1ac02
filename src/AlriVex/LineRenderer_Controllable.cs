/*
 * Exposes the LineRenderer on the same GameObject, fetched in Awake. RequireComponent ensures one
 * is there.
 */
using UnityEngine;

namespace AlriVex
{
	[RequireComponent(typeof(LineRenderer))]
	public class LineRenderer_Controllable : MonoBehaviour
	{
		public LineRenderer line;

		void Awake()
		{
			line = GetComponent<LineRenderer>();
		}
	}
}
