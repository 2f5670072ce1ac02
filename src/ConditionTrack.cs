/*
 * Timeline track, drawn dark red, that holds ConditionClip items.
 */
using System;
using UnityEngine;
using UnityEngine.Timeline;

namespace AlriVex
{
	[Serializable]
	[TrackColor(0.6f, 0f, 0f)]
	[TrackClipType(typeof(ConditionClip))]
	public class ConditionTrack : TrackAsset 
	{
	}
}
