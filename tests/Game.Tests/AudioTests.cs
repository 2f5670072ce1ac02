/*
 * Exercises the area audio of a booted Master scene. BootWithAudio registers its own
 * Play_Internals builder, so the scene's ContentManager_Audio gets two hand-built groups. Each
 * test then drives the static ContentManager_Audio calls, area loads or moving colliders, and
 * reads the state back from the StudioEventEmitters. The groups live in static fields that the
 * scene callback fills, so they are set only once the boot's frames have run. Every helper object
 * is created with its own emitter, which is how Emitter finds one by child name, and area volumes
 * are built inactive and configured before activation.
 */
using System;
using System.IO;
using AlriVex;
using Example;
using FMODUnity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    // ContentManager_Audio in Play_Internals holds a group for the lobby (129) and one for another
    // area (7); each has a bank, events "Lever_On" and "Counted" (not single-use), a parameter event
    // "Progress" ramping its AudioEventMemory, and area music reading that memory.
    public class AudioTests
    {
        /// <summary>
        /// Filled by the Play_Internals callback in BootWithAudio. Each boot replaces them with the
        /// new scene's groups, so a test must not keep groups from an earlier boot.
        /// </summary>
        static ContentAudioGroup lobby, street;

        /// <summary>
        /// Boots as Boot.Start does, but with a Play_Internals of its own. The user folder is
        /// emptied first, so no save from another test picks the starting area or level.
        /// </summary>
        static void BootWithAudio()
        {
            Boot.Fresh();
            if (Directory.Exists(Boot.User)) Directory.Delete(Boot.User, true);
            Directory.CreateDirectory(Boot.User);
            Scenes.Register(Boot.Data, Boot.User);
            // Registered after Scenes.Register, so it takes the place of the standard
            // Play_Internals builder. It still runs Scenes.PlayInternals first, so the audio
            // manager exists before the groups are attached to it.
            Host.RegisterScene("Play_Internals", () =>
            {
                Scenes.PlayInternals();
                ContentManager_Audio audio = UnityEngine.Object.FindObjectOfType<ContentManager_Audio>();
                // Lobby gets code 129, the area the game starts in, and street gets 7. So at boot
                // only the lobby group is expected to be active and its bank loaded.
                audio.audioGroups = new[] { lobby = Group("Lobby", 129, audio.transform), street = Group("Street", 7, audio.transform) };
                // Only the lobby's "Counted" receiver goes on the list muted during a level
                // transition.
                audio.muteDuringLevelTransition.Add(Child<ReceiveAudioEvents>(lobby, "Counted"));
            });
            SceneManager.LoadScene("Master");
            // 120 frames give the Master scene time to load the area and its audio before any
            // assertion.
            Host.Frames(120);
        }

        /// <summary>
        /// The GameObject is created with a StudioEventEmitter already on it, so every child these
        /// helpers make has an emitter for Emitter to return and for the components to point at.
        /// Parenting with worldPositionStays false puts it at the group's origin.
        /// </summary>
        static T Add<T>(Transform parent, string name) where T : Component
        {
            GameObject go = new GameObject(name, typeof(StudioEventEmitter));
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Builds one area's audio group under the manager. The code list ties it to an area, the
        /// bank loader is what Loaded reports on, and the tests find the children again by these
        /// exact names.
        /// </summary>
        static ContentAudioGroup Group(string name, int code, Transform parent)
        {
            ContentAudioGroup group = new GameObject(name).AddComponent<ContentAudioGroup>();
            group.transform.SetParent(parent, false);
            group.codes.Add(code);
            group.audioBank = group.gameObject.AddComponent<StudioBankLoader>();
            Add<ReceiveAudioEvents>(group.transform, "Lever_On").eventName = "Lever_On";
            ReceiveAudioEvents counted = Add<ReceiveAudioEvents>(group.transform, "Counted");
            counted.eventName = "Counted";
            // Not single-use, so plays are counted and only the last stop silences it; the
            // Lever_On receiver keeps the default.
            counted.singleUse = false;
            AudioEventMemory memory = Add<AudioEventMemory>(group.transform, "Memory");
            memory.audioEvent = memory.GetComponent<StudioEventEmitter>();
            memory.paramName = "Progress";
            ReceiveParameterEvents progress = Add<ReceiveParameterEvents>(group.transform, "Progress");
            progress.eventName = "Progress";
            // The parameter receiver ramps the shared memory over timeUp seconds. That memory sets
            // the Memory emitter's "Progress" parameter, and the area music reads the same memory.
            progress.mode = ReceiveParameterEvents.Target.onRecieve;
            progress.timeUp = 1f;
            progress.param = memory;
            AreaMusic music = Add<AreaMusic>(group.transform, "Music");
            music.audioEvent = music.GetComponent<StudioEventEmitter>();
            music.param = memory;
            return group;
        }

        /// <summary>
        /// Looks up a direct child by name only. Transform.Find returns null for a missing name, so
        /// a typo fails with a NullReferenceException rather than an assertion.
        /// </summary>
        static T Child<T>(ContentAudioGroup group, string name) where T : Component { return group.transform.Find(name).GetComponent<T>(); }

        static StudioEventEmitter Emitter(ContentAudioGroup group, string name) { return Child<StudioEventEmitter>(group, name); }

        [Fact]
        public void TheAreaChangeActivatesItsGroupsAndSetEventPlaysTheirEmitters()
        {
            BootWithAudio();
            Assert.True(lobby.gameObject.activeSelf);
            Assert.True(lobby.audioBank.Loaded);
            Assert.True(Emitter(lobby, "Music").IsPlaying());
            Assert.False(street.gameObject.activeSelf);
            Assert.False(street.audioBank.Loaded);
            Assert.False(Emitter(street, "Music").IsPlaying());

            // Only the active lobby's emitter is expected to play. The inactive street group's
            // emitter of the same name stays silent.
            ContentManager_Audio.SetEvent("Lever_On");
            Assert.True(Emitter(lobby, "Lever_On").IsPlaying());
            Assert.False(Emitter(street, "Lever_On").IsPlaying());
            Assert.True(ContentManager_Audio.IsPlaying("Lever_On"));
            ContentManager_Audio.SetEvent("Lever_On", false);
            Assert.False(Emitter(lobby, "Lever_On").IsPlaying());
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void AnAreaChangeDeactivatesAPreparedGroupOfAnotherArea()
        {
            BootWithAudio();
            // Preparing area 7 is expected to load street's bank and start its music even though
            // lobby is the current area.
            ContentManager_Audio.instance.OnPrepArea(7);
            Assert.True(street.audioBank.Loaded);
            Assert.True(Emitter(street, "Music").IsPlaying());
            // Loading area 129 again is expected to undo that preparation: the street group is
            // deactivated, its bank unloaded and its music stopped.
            ContentManager.instance.StartCoroutine(ContentManager.instance.LoadWithCode(129, false));
            Host.Frames(60);
            Assert.False(street.gameObject.activeSelf);
            Assert.False(street.audioBank.Loaded);
            Assert.False(Emitter(street, "Music").IsPlaying());
            Assert.True(lobby.audioBank.Loaded);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void EventsThatAreNotSingleUseStopWithTheirLastReferenceAndMuteBusSilencesThem()
        {
            BootWithAudio();
            StudioEventEmitter counted = Emitter(lobby, "Counted"), single = Emitter(lobby, "Lever_On");
            ContentManager_Audio.SetEvent("Counted");
            ContentManager_Audio.SetEvent("Counted");
            ContentManager_Audio.SetEvent("Lever_On");
            ContentManager_Audio.SetEvent("Lever_On");
            // Trace: Counted is set twice and stopped once, so one reference is left and it keeps
            // playing. Lever_On is also set twice and stopped once, but it stops, since it does
            // not count.
            ContentManager_Audio.SetEvent("Counted", false);
            ContentManager_Audio.SetEvent("Lever_On", false);
            Assert.True(counted.IsPlaying() && ContentManager_Audio.IsPlaying("Counted"));
            Assert.False(single.IsPlaying());
            ContentManager_Audio.SetEvent("Counted", false);
            Assert.False(counted.IsPlaying() || ContentManager_Audio.IsPlaying("Counted"));

            // While the bus is muted a new SetEvent is not expected to start the emitter; after
            // unmuting, the same call plays it.
            ContentManager_Audio.MuteBus(true);
            ContentManager_Audio.SetEvent("Counted");
            Assert.False(counted.IsPlaying());
            ContentManager_Audio.MuteBus(false);
            ContentManager_Audio.SetEvent("Counted");
            Assert.True(counted.IsPlaying());
        }

        [Fact]
        public void ACompletedSavableRampsTheParameterOfActiveGroupsAndSetsItInOthers()
        {
            BootWithAudio();
            // The sender watches the current level's savable for "Progress". Five frames before
            // completion leave the lobby memory at 0.
            SendParameterEvents send = new GameObject("Send").AddComponent<SendParameterEvents>();
            send.eventName = "Progress";
            send.savable = LevelImproved.current.savable;
            Host.Frames(5);
            Assert.Equal(0f, Emitter(lobby, "Memory").GetParameter("Progress"));

            // After completion the sender is expected to disable itself. The active lobby ramps
            // over its receiver's timeUp of 1 second: about halfway after 31 frames and at 1 after
            // 40 more. The inactive street group gets 1 straight away.
            LevelImproved.current.savable.SetCompleted(true, false);
            Host.Frames(31);
            Assert.False(send.enabled);
            Assert.InRange(Emitter(lobby, "Memory").GetParameter("Progress"), 0.45f, 0.55f);
            Assert.Equal(1f, Emitter(street, "Memory").GetParameter("Progress"));
            Host.Frames(40);
            Assert.Equal(1f, Emitter(lobby, "Memory").GetParameter("Progress"), 3);

            // an inactive group's event without a memory keeps its value alone
            ReceiveParameterEvents idle = Child<ReceiveParameterEvents>(street, "Progress");
            // The receiver comes from the inactive street group, which the completion already set
            // directly rather than ramped.
            idle.param = null;
            ContentManager_Audio.SetParameterEvent("Progress", 1);
            Assert.Equal(2f, idle.value);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void SendAudioEventsPlaysItsEventWhileItsSequencePlays()
        {
            BootWithAudio();
            // The sequence object is built inactive and named "Lever_On" before activation, so
            // SendAudioEvents has its sequence and its name before it first runs.
            GameObject go = new GameObject("Sequence");
            go.SetActive(false);
            SequenceObject sequence = go.AddComponent<SequenceObject>();
            sequence.duration = 0.5f;
            sequence.points.AddRange(new[] { Vector3.zero, Vector3.up });
            sequence.rots.AddRange(new[] { Quaternion.identity, Quaternion.identity });
            go.AddComponent<SendAudioEvents>().sequenceObject = sequence;
            go.name = "Lever_On";
            go.SetActive(true);
            Host.Frame();
            // After one frame to enable, playing the 0.5-second sequence is expected to start the
            // lobby's Lever_On within two frames. The emitter is expected to stop once the
            // sequence has finished, 40 frames later.
            sequence.Play(true);
            Host.Frames(2);
            Assert.True(Emitter(lobby, "Lever_On").IsPlaying());
            Host.Frames(40);
            Assert.False(sequence.isPlaying);
            Assert.False(Emitter(lobby, "Lever_On").IsPlaying());
            Assert.Empty(Host.Exceptions);
        }

        /// <summary>
        /// A tagged body that area triggers can detect, a collider plus a Rigidbody. It starts at z
        /// -100, away from every area built in these tests.
        /// </summary>
        static Transform Mover(string tag)
        {
            GameObject go = new GameObject(tag, typeof(SphereCollider), typeof(Rigidbody));
            go.tag = tag;
            go.transform.position = new Vector3(0, 0, -100);
            return go.transform;
        }

        /// <summary>
        /// Builds an area volume inactive, with a trigger box and its own emitter, so the
        /// component's fields can be set before it is activated.
        /// </summary>
        static T Area<T>(Vector3 position) where T : Component
        {
            GameObject go = new GameObject(typeof(T).Name, typeof(StudioEventEmitter));
            go.SetActive(false);
            go.transform.position = position;
            go.AddComponent<BoxCollider>().isTrigger = true;
            return go.AddComponent<T>();
        }

        [Fact]
        public void AreaEmittersFollowTheCameraAndTheirParameters()
        {
            BootWithAudio();
            // The listener tag drives the ambience and the camera tag drives the area manager, so
            // the two movers are placed separately.
            Transform listener = Mover("MainCameraAudio"), camera = Mover("MainCamera");
            AmbientArea ambient = Area<AmbientArea>(new Vector3(50, 0, 0));
            ambient.audioEvent = ambient.GetComponent<StudioEventEmitter>();
            ambient.gameObject.SetActive(true);
            AreaAudioManager manager = Area<AreaAudioManager>(new Vector3(60, 0, 0));
            manager.emitter = manager.GetComponent<StudioEventEmitter>();
            manager.parameters.Add("Progress");
            manager.values.Add(0f);
            manager.gameObject.SetActive(true);
            WindAudioEvent wind = new GameObject("Wind", typeof(StudioEventEmitter)).AddComponent<WindAudioEvent>();
            wind.audioEvent = wind.GetComponent<StudioEventEmitter>();
            wind.max = 1000f;
            Host.Frames(3);

            listener.position = ambient.transform.position;
            camera.position = manager.transform.position;
            Host.Frames(3);
            Assert.True(ambient.audioEvent.IsPlaying());
            Assert.True(manager.emitter.IsPlaying());
            // disabled and enabled again with the listener inside, the ambience plays again
            ambient.gameObject.SetActive(false);
            Host.Frames(3);
            ambient.gameObject.SetActive(true);
            Host.Frames(3);
            Assert.True(ambient.audioEvent.IsPlaying());
            // The test expects changes to add up: 0.5 then 0.25 leaves 0.75 on the emitter.
            manager.SetParameter("Progress", 0.5f);
            manager.SetParameter("Progress", 0.25f);
            Assert.Equal(0.75f, manager.emitter.GetParameter("Progress"));
            listener.position = Vector3.zero;
            Host.Frames(3);
            Assert.False(ambient.audioEvent.IsPlaying());
            // Deactivating the manager is expected to stop its emitter at once, without waiting a
            // frame.
            manager.gameObject.SetActive(false);
            Assert.False(manager.emitter.IsPlaying());

            // the wind's first frame saw the camera come from the origin; it stands still since
            Assert.True(wind.audioEvent.IsPlaying());
            // The first reading is taken after the camera's jump. After 30 still frames the speed
            // is expected to have fallen to at most 60 percent of it, but not to zero.
            float gust = wind.audioEvent.GetParameter("Camera Speed");
            Host.Frames(30);
            Assert.InRange(wind.audioEvent.GetParameter("Camera Speed"), 0.01f, gust * 0.6f);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void AParameterTriggerRampsItsValueIntoItsEmitter()
        {
            BootWithAudio();
            Transform camera = Mover("MainCamera");
            // On enter the parameter goes to max (1), on exit to min. In trigger mode the value
            // ramps rather than jumps, reaching about halfway after 31 frames.
            StudioParameterTrigger_Extended trigger = Area<StudioParameterTrigger_Extended>(new Vector3(50, 0, 0));
            trigger.emitter = trigger.GetComponent<StudioEventEmitter>();
            trigger.paramName = "Height";
            trigger.mode = StudioParameterTrigger_Extended.Mode.trigger;
            trigger.enter = StudioParameterTrigger_Extended.Target.max;
            trigger.exit = StudioParameterTrigger_Extended.Target.min;
            trigger.max = 1f;
            trigger.gameObject.SetActive(true);

            camera.position = trigger.transform.position;
            Host.Frames(31);
            Assert.InRange(trigger.emitter.GetParameter("Height"), 0.4f, 0.55f);
            // The component's own value is expected to equal what it writes into the emitter.
            Assert.Equal(trigger.value, trigger.emitter.GetParameter("Height"));
            Host.Frames(40);
            Assert.Equal(1f, trigger.emitter.GetParameter("Height"), 3);
            // Leaving the trigger ramps back toward min. 31 frames after sitting at 1, the value
            // is expected between 0.45 and 0.6.
            camera.position = Vector3.zero;
            Host.Frames(31);
            Assert.InRange(trigger.emitter.GetParameter("Height"), 0.45f, 0.6f);
            Assert.Empty(Host.Exceptions);
        }
    }
}
