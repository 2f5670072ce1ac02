// Stand-in for UnityEngine (Unity engine): UnityEngine.Playables. Not Unity's code.
// A director plays a TimelineAsset built in code (see Timeline/Timeline.cs): it creates each clip's
// playable once, calls OnBehaviourPlay when its time enters a clip, ProcessFrame while inside and
// OnBehaviourPause when it leaves the clip or the director pauses or stops.
using System.Collections.Generic;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }
    public enum DirectorWrapMode { Hold, Loop, None }
    /// <summary>
    /// Only GameTime and Manual exist here, with Unity's numeric values; Unity also has DSPClock
    /// and UnScaledGameTime.
    /// </summary>
    public enum DirectorUpdateMode { GameTime = 1, Manual = 3 }

    /// <summary>
    /// FrameData carries no fields here, so every callback gets default(FrameData); Unity's
    /// FrameData reports per-frame values such as deltaTime and weight.
    /// </summary>
    public struct FrameData { }

    public interface IExposedPropertyTable { }

    internal class PlayableNode
    {
        internal PlayableBehaviour behaviour;
        internal double duration = double.PositiveInfinity;
    }

    public struct Playable
    {
        internal PlayableNode node;
    }

    public struct PlayableGraph
    {
        internal PlayableDirector director;

        public IExposedPropertyTable GetResolver() { return director; }
    }

    public struct ScriptPlayable<T> where T : PlayableBehaviour, new()
    {
        internal PlayableNode node;

        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            PlayableBehaviour behaviour = template != null ? template.Clone() : new T();
            return new ScriptPlayable<T> { node = new PlayableNode { behaviour = behaviour } };
        }

        public T GetBehaviour() { return (T)node.behaviour; }

        public static implicit operator Playable(ScriptPlayable<T> playable)
        {
            return new Playable { node = playable.node };
        }

        public static explicit operator ScriptPlayable<T>(Playable playable)
        {
            if (playable.node != null && !(playable.node.behaviour is T))
                throw new System.InvalidCastException("Playable is not a ScriptPlayable<" + typeof(T).Name + ">");
            return new ScriptPlayable<T> { node = playable.node };
        }
    }

    public static class PlayableExtensions
    {
        public static double GetDuration<T>(this ScriptPlayable<T> playable) where T : PlayableBehaviour, new()
        {
            return playable.node.duration;
        }
    }

    [System.Serializable]
    public abstract class PlayableBehaviour
    {
        public virtual void OnGraphStart(Playable playable) { }
        public virtual void OnGraphStop(Playable playable) { }
        public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
        public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }

        internal PlayableBehaviour Clone() { return (PlayableBehaviour)MemberwiseClone(); }
    }

    public abstract class PlayableAsset : ScriptableObject
    {
        public virtual double duration { get { return double.PositiveInfinity; } }

        /// <summary>
        /// Here this is virtual and returns a default Playable with no node, which BuildGraph
        /// skips; in Unity, CreatePlayable is abstract and every asset must implement it.
        /// </summary>
        public virtual Playable CreatePlayable(PlayableGraph graph, GameObject owner) { return default(Playable); }
    }

    // ExposedReference<T> resolves to its defaultValue: the stand-in keeps no exposed-name table.
    [System.Serializable]
    public struct ExposedReference<T> where T : Object
    {
        public string exposedName;
        public Object defaultValue;

        public T Resolve(IExposedPropertyTable resolver) { return defaultValue as T; }
    }

    // A Behaviour in Unity; a MonoBehaviour here so that its Update advances time in GameTime mode.
    public class PlayableDirector : MonoBehaviour, IExposedPropertyTable
    {
        private class ClipState
        {
            internal TimelineClip clip;
            internal TrackAsset track;
            internal Playable playable;
            internal bool active;
        }

        public PlayableAsset playableAsset;
        public DirectorWrapMode extrapolationMode = DirectorWrapMode.Hold;
        public DirectorUpdateMode timeUpdateMode = DirectorUpdateMode.GameTime;
        public double initialTime;
        public double time;

        private PlayState playState = PlayState.Paused;
        private List<ClipState> graph;
        private readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();
        private int evaluation;

        public PlayState state { get { return playState; } }
        public double duration { get { return playableAsset != null ? playableAsset.duration : 0; } }

        public void SetGenericBinding(Object key, Object value) { bindings[key] = value; }

        public Object GetGenericBinding(Object key)
        {
            Object value;
            bindings.TryGetValue(key, out value);
            return value;
        }

        public void Play()
        {
            if (graph == null)
            {
                time = initialTime;
                BuildGraph();
            }
            playState = PlayState.Playing;
        }

        public void Pause()
        {
            playState = PlayState.Paused;
            PauseActive();
        }

        public void Stop()
        {
            playState = PlayState.Paused;
            if (graph == null)
                return;
            PauseActive();
            List<ClipState> old = graph;
            graph = null;
            foreach (ClipState c in old)
                c.playable.node.behaviour.OnGraphStop(c.playable);
        }

        public void Evaluate()
        {
            if (graph == null)
                BuildGraph();
            int run = ++evaluation;
            double t = time;
            // Clips left first, then clips entered and played; a callback that evaluates the
            // director again (sets its time) ends this pass.
            foreach (ClipState c in graph.ToArray())
            {
                if (c.active && !Inside(c.clip, t))
                {
                    c.active = false;
                    c.playable.node.behaviour.OnBehaviourPause(c.playable, default(FrameData));
                    if (run != evaluation)
                        return;
                }
            }
            foreach (ClipState c in graph.ToArray())
            {
                if (!Inside(c.clip, t))
                    continue;
                if (!c.active)
                {
                    c.active = true;
                    c.playable.node.behaviour.OnBehaviourPlay(c.playable, default(FrameData));
                    if (run != evaluation)
                        return;
                }
                c.playable.node.behaviour.ProcessFrame(c.playable, default(FrameData), GetGenericBinding(c.track));
                if (run != evaluation)
                    return;
            }
        }

        private void Update()
        {
            if (playState != PlayState.Playing || timeUpdateMode != DirectorUpdateMode.GameTime)
                return;
            time += Time.deltaTime;
            double end = duration;
            if (time >= end)
            {
                if (extrapolationMode == DirectorWrapMode.Loop)
                    time = end > 0 ? time % end : 0;
                else if (extrapolationMode == DirectorWrapMode.Hold)
                    time = end;
                else
                {
                    Stop();
                    time = initialTime;
                    return;
                }
            }
            Evaluate();
        }

        private static bool Inside(TimelineClip clip, double t)
        {
            return t >= clip.start && t < clip.end;
        }

        private void PauseActive()
        {
            if (graph == null)
                return;
            foreach (ClipState c in graph.ToArray())
            {
                if (c.active)
                {
                    c.active = false;
                    c.playable.node.behaviour.OnBehaviourPause(c.playable, default(FrameData));
                }
            }
        }

        private void BuildGraph()
        {
            graph = new List<ClipState>();
            TimelineAsset timeline = playableAsset as TimelineAsset;
            if (timeline == null)
                return;
            PlayableGraph g = new PlayableGraph { director = this };
            foreach (TrackAsset track in timeline.tracks)
            {
                foreach (TimelineClip clip in track.clips)
                {
                    PlayableAsset asset = clip.asset as PlayableAsset;
                    if (asset == null)
                        continue;
                    Playable p = asset.CreatePlayable(g, gameObject);
                    if (p.node == null)
                        continue;
                    p.node.duration = clip.duration;
                    graph.Add(new ClipState { clip = clip, track = track, playable = p });
                }
            }
            foreach (ClipState c in graph)
                c.playable.node.behaviour.OnGraphStart(c.playable);
        }
    }
}
