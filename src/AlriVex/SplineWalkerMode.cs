/*
 * Enumerates three spline walker modes: Once, Loop and PingPong.
 */
using UnityEngine;

namespace AlriVex
{
	public enum SplineWalkerMode
	{
		Once,
		Loop,
		PingPong
	}
}
