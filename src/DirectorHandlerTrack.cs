/*
 * Timeline track, drawn dark blue, holding DirectorHandlerClip items and bound to a
 * TimelineManager; property gathering defers entirely to the base track.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
[TrackColor(0, 0, .43f)]
[TrackClipType(typeof(DirectorHandlerClip))]
[TrackBindingType(typeof(TimelineManager))]
public class DirectorHandlerTrack : TrackAsset
{
	public DirectorHandlerTrack()
	{
	}

	public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
	{
		base.GatherProperties(director, driver);
	}
}
