/*
 * Holds two public Vector3 fields, p0 and p1, and has no behaviour.
 */
using UnityEngine;

namespace AlriVex
{
	public class Line : MonoBehaviour
	{
		public Vector3 p0;
		public Vector3 p1;
	}
}
