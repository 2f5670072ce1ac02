/*
 * Tests how a TimelineManager and the clips on its tracks behave while it plays timeline assets
 * built in code. Host steps the game one frame of 1/60 s at a time. Each test starts a fresh
 * engine with Boot.Fresh and makes a manager over a Manual-update director. It then adds tracks,
 * each bound to that manager and holding one clip, and checks the director's time and state and
 * the ConditionalValue objects the clips read or set. A timeline's length follows the end of its
 * last clip, so clips are placed to decide where Hold or Loop takes effect.
 */
using AlriVex;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;

namespace Game.Tests
{
    // A TimelineManager drives its director (Manual update) through a timeline built in code.
    public class TimelineTests
    {
        /// <summary>
        /// Only defaultValue is set, so no name is registered in any director's reference table,
        /// and resolving the reference gives back the object itself.
        /// </summary>
        static ExposedReference<T> Ref<T>(T value) where T : Object { return new ExposedReference<T> { defaultValue = value }; }

        /// <summary>
        /// The condition starts at the given value; tests later flip it with SetValue to release or
        /// re-arm the clips that read it.
        /// </summary>
        static ConditionalValue Condition(bool value)
        {
            ConditionalValue c = new GameObject("Condition").AddComponent<ConditionalValue>();
            c.SetValue(value);
            return c;
        }

        // A director that the manager drives, holding an empty timeline.
        static TimelineManager Manager(DirectorWrapMode wrap)
        {
            GameObject go = new GameObject("Timeline");
            PlayableDirector director = go.AddComponent<PlayableDirector>();
            director.playableAsset = new TimelineAsset();
            // Manual mode stops the director from advancing on game time, so all progress the
            // tests measure must come through the manager.
            director.timeUpdateMode = DirectorUpdateMode.Manual;
            // At the timeline's end, Hold leaves the director paused at the final time and Loop
            // wraps back to zero, as the first test checks.
            director.extrapolationMode = wrap;
            return go.AddComponent<TimelineManager>();
        }

        // A track of its own holding one clip, bound to the director's manager.
        static TClip Clip<TTrack, TClip>(PlayableDirector director, double start, double duration) where TTrack : TrackAsset, new() where TClip : PlayableAsset, new()
        {
            // Every call makes a new track named after the clip type, so several clips of one type
            // still get a track each.
            TTrack track = ((TimelineAsset)director.playableAsset).CreateTrack<TTrack>(typeof(TClip).Name);
            // For a director whose object has no TimelineManager, such as the handled director in
            // the handler test, GetComponent yields null and the track is bound to null.
            director.SetGenericBinding(track, director.GetComponent<TimelineManager>());
            TimelineClip clip = track.CreateClip<TClip>();
            clip.start = start;
            clip.duration = duration;
            // The asset is returned rather than the TimelineClip, so callers can set the clip's
            // own fields; start and duration are in seconds.
            return (TClip)clip.asset;
        }

        static PlayableDirector Play(TimelineManager manager)
        {
            Host.Frame();
            manager.Play();
            // The director is returned so tests can read its time and state after stepping frames.
            return manager.GetComponent<PlayableDirector>();
        }

        static void Sets(TimelineManager manager, ConditionalValue value, double start, double duration)
        {
            ConditionClip clip = Clip<ConditionTrack, ConditionClip>(manager.GetComponent<PlayableDirector>(), start, duration);
            clip.value = Ref(value);
            // With set true, the tests expect the value to be true while the playhead is inside
            // the clip and restored once it leaves or pauses.
            clip.set = true;
        }

        [Fact]
        public void TheManagerAdvancesItsTimelineAndHoldsOrLoopsAtTheEnd()
        {
            Boot.Fresh();
            ConditionalValue lit = Condition(false);
            TimelineManager manager = Manager(DirectorWrapMode.Hold);
            Sets(manager, lit, 0.5, 0.5);
            PlayableDirector director = Play(manager);
            // 20 frames at 1/60 s reach 0.333 s, still before the clip at 0.5 s, so the value is
            // still false.
            Host.Frames(20);
            Assert.Equal(20 / 60.0, director.time, 3);
            Assert.False(lit.Value);
            // 45 frames in total reach 0.75 s, inside the clip's 0.5 to 1.0 s.
            Host.Frames(25);
            Assert.True(lit.Value);
            // 75 frames would reach 1.25 s; Hold stops the director paused at the 1.0 s end, and
            // leaving the clip restores false.
            Host.Frames(30);
            Assert.Equal(PlayState.Paused, director.state);
            Assert.False(lit.Value);
            Assert.Equal(1.0, director.time, 3);

            // With Loop, the same 75 frames, or 1.25 s, wrap to 0.25 s and the director keeps
            // playing.
            manager = Manager(DirectorWrapMode.Loop);
            Sets(manager, lit, 0.5, 0.5);
            director = Play(manager);
            Host.Frames(75);
            Assert.Equal(PlayState.Playing, director.state);
            Assert.InRange(director.time, 0.2, 0.3);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void AConditionClipRestoresItsValueWhenTheTimelinePausesInside()
        {
            Boot.Fresh();
            ConditionalValue lit = Condition(false);
            TimelineManager manager = Manager(DirectorWrapMode.Hold);
            Sets(manager, lit, 0, 1);
            Play(manager);
            Host.Frames(10);
            Assert.True(lit.Value);
            // Pause restores the value at once, with no frame in between; after Play, one frame is
            // needed before the clip sets the value again.
            manager.Pause();
            Assert.False(lit.Value);
            manager.Play();
            Host.Frame();
            Assert.True(lit.Value);
        }

        /// <summary>
        /// Every worker clip lasts 0.5 s; _is is the value the condition must have, _at the region
        /// of the clip, and _do whether the clip holds or loops there.
        /// </summary>
        static void Worker(TimelineManager manager, ConditionalValue condition, double start, ClipRegion at, DirectorWrapMode _do)
        {
            WorkerClip clip = Clip<WorkerTrack, WorkerClip>(manager.GetComponent<PlayableDirector>(), start, 0.5);
            clip.condition = Ref(condition);
            clip._is = true;
            clip._at = at;
            clip._do = _do;
        }

        // A worker clip at 1..1.5 s of a 2 s timeline whose condition has the value it tests for keeps the
        // time in [low, high] until the condition changes; then the timeline runs to its end.
        [Theory]
        [InlineData(ClipRegion.any, DirectorWrapMode.Loop, 0.5, 1.02)]
        [InlineData(ClipRegion.any, DirectorWrapMode.Hold, 1.0, 1.02)]
        [InlineData(ClipRegion.end, DirectorWrapMode.Loop, 1.0, 1.52)]
        [InlineData(ClipRegion.end, DirectorWrapMode.Hold, 1.5, 1.52)]
        public void AWorkerClipLoopsOrHoldsAtItsRegionWhileItsConditionHasItsValue(ClipRegion at, DirectorWrapMode _do, double low, double high)
        {
            Boot.Fresh();
            ConditionalValue waiting = Condition(true);
            TimelineManager manager = Manager(DirectorWrapMode.Hold);
            Worker(manager, waiting, 1, at, _do);
            // This clip sets nothing; it stretches the timeline to 2 s, so the end lies past the
            // worker at 1 to 1.5 s.
            Clip<ConditionTrack, ConditionClip>(manager.GetComponent<PlayableDirector>(), 0, 2);
            PlayableDirector director = Play(manager);
            // 95 frames are 1.58 s, past every expected upper bound, so a time inside the range
            // shows the hold or loop has already taken over.
            Host.Frames(95);
            // The 0.02 margin above each bound allows about one 1/60 s frame past the point where
            // the time is held or looped.
            for (int i = 0; i < 60; i++)
            {
                Host.Frame();
                Assert.InRange(director.time, low, high);
            }
            // With the condition false the worker lets go, and 95 more frames reach the 2 s end,
            // where the manager's Hold pauses the director.
            waiting.SetValue(false);
            Host.Frames(95);
            Assert.Equal(PlayState.Paused, director.state);
            Assert.InRange(director.time, 2.0, 2.02);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void AStartWorkerHoldsWhenItsClipIsEnteredAgain()
        {
            Boot.Fresh();
            ConditionalValue waiting = Condition(true);
            // The worker is the only clip, so the looping timeline is 1 s long and the clip covers
            // 0.5 to 1.0 s.
            TimelineManager manager = Manager(DirectorWrapMode.Loop);
            Worker(manager, waiting, 0.5, ClipRegion.start, DirectorWrapMode.Hold);
            PlayableDirector director = Play(manager);
            // the first entry holds too, though it comes before the clip's first frame gives it its track binding
            Host.Frames(70);
            Assert.InRange(director.time, 0.5, 0.52);
            waiting.SetValue(false);
            // Once released, 10 frames move the time 0.167 s to about 0.67 s.
            Host.Frames(10);
            Assert.InRange(director.time, 0.6, 0.7);
            waiting.SetValue(true);
            // From 0.67 s the time reaches 1.0, wraps to 0 and is back at 0.5 after about 0.83 s,
            // or 50 frames, so within 60 frames the clip is entered again and holds.
            Host.Frames(60);
            Assert.InRange(director.time, 0.5, 0.52);
        }

        [Fact]
        public void ADirectorHandlerClipPlaysOrPausesItsDirectorByItsCondition()
        {
            Boot.Fresh();
            ConditionalValue go = Condition(true);
            PlayableDirector handled = new GameObject("Handled").AddComponent<PlayableDirector>();
            handled.playableAsset = new TimelineAsset();
            // This clip gives the handled timeline a 10 s length, so it cannot end during the
            // test.
            Clip<ConditionTrack, ConditionClip>(handled, 0, 10);
            TimelineManager manager = Manager(DirectorWrapMode.Hold);
            DirectorHandlerClip clip = Clip<DirectorHandlerTrack, DirectorHandlerClip>(manager.GetComponent<PlayableDirector>(), 0, 1);
            clip.director = Ref(handled);
            clip.condition = Ref(go);
            // isTrue makes the handler play its director while the condition is true and pause it
            // otherwise.
            clip.isTrue = true;
            Play(manager);
            Host.Frames(30);
            Assert.Equal(PlayState.Playing, handled.state);
            // 30 frames of the manager are 0.5 s, and the handled director is expected to have
            // moved about as far.
            Assert.InRange(handled.time, 0.45, 0.52);
            go.SetValue(false);
            Host.Frames(10);
            Assert.Equal(PlayState.Paused, handled.state);
            // While paused, its time must not change over further frames.
            double paused = handled.time;
            Host.Frames(10);
            Assert.Equal(paused, handled.time);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void ParticleTimeControlPlaysAndStopsItsParticlesWithItsClip()
        {
            Boot.Fresh();
            ParticleSystem_TimeControl control = new GameObject("Particles").AddComponent<ParticleSystem_TimeControl>();
            control.ps = control.gameObject.AddComponent<ParticleSystem>();
            // Called through ITimeControl, the interface Timeline's control clips use, with no
            // director involved.
            ITimeControl clip = control;
            clip.OnControlTimeStart();
            clip.SetTime(0.5);
            Assert.True(control.ps.isPlaying);
            clip.OnControlTimeStop();
            Assert.False(control.ps.isPlaying);
        }
    }
}
