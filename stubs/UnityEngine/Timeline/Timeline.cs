// Stand-in for the Unity Timeline package (com.unity.timeline): UnityEngine.Timeline. Not Unity's code.
// A timeline is built in code as in Unity's API:
//   var timeline = new TimelineAsset();
//   var track = timeline.CreateTrack<WorkerTrack>("Workers");
//   TimelineClip clip = track.CreateClip<WorkerClip>();   // placed at the track's end, 5 s long
//   clip.start = 1; clip.duration = 2; ((WorkerClip)clip.asset)._do = DirectorWrapMode.Hold;
//   director.playableAsset = timeline; director.SetGenericBinding(track, timelineManager);
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    /// <summary>
    /// A track's duration is the latest clip end, and a timeline's is the latest track end, so
    /// empty ones give 0; two CreateClip calls on one track give clips spanning 0 to 5 and 5 to 10.
    /// </summary>
    public interface IPropertyCollector { }

    public interface ITimeControl
    {
        void SetTime(double time);
        void OnControlTimeStart();
        void OnControlTimeStop();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : Attribute
    {
        public TrackBindingTypeAttribute(Type type) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public TrackClipTypeAttribute(Type clipClass) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        public TrackColorAttribute(float r, float g, float b) { }
    }

    public class TimelineClip
    {
        public double start;
        public double duration = 5;
        public Object asset;

        public double end { get { return start + duration; } }
    }

    public abstract class TrackAsset : PlayableAsset
    {
        internal readonly List<TimelineClip> clips = new List<TimelineClip>();

        public override double duration
        {
            get
            {
                double end = 0;
                foreach (TimelineClip c in clips)
                    end = Math.Max(end, c.end);
                return end;
            }
        }

        public virtual void GatherProperties(PlayableDirector director, IPropertyCollector driver) { }

        public TimelineClip CreateClip<T>() where T : PlayableAsset, new()
        {
            TimelineClip clip = new TimelineClip { start = duration, asset = new T() };
            clips.Add(clip);
            return clip;
        }
    }

    public class TimelineAsset : PlayableAsset
    {
        internal readonly List<TrackAsset> tracks = new List<TrackAsset>();

        public override double duration
        {
            get
            {
                double end = 0;
                foreach (TrackAsset t in tracks)
                    end = Math.Max(end, t.duration);
                return end;
            }
        }

        public T CreateTrack<T>(string trackName) where T : TrackAsset, new()
        {
            T track = new T();
            track.name = trackName;
            tracks.Add(track);
            return track;
        }
    }
}
