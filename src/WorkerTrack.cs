/*
 * Timeline track, drawn dark green, holding WorkerClip items and bound to a TimelineManager;
 * property gathering defers entirely to the base track.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace AlriVex
{
	[Serializable]
	[TrackColor(0, .32f, 0)]
	[TrackClipType(typeof(WorkerClip))]
	[TrackBindingType(typeof(TimelineManager))]
	public class WorkerTrack : TrackAsset
	{
		public WorkerTrack()
		{
		}

		public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
		{
			base.GatherProperties(director, driver);
		}
	}
}
