// Stand-in for FMOD Studio and its Unity integration (FMOD, FMOD.Studio, FMODUnity). Not FMOD's code.
// Keeps state (playing, parameters, bus volume, bank loaded) and makes no sound.
using System.Collections.Generic;
using UnityEngine;

namespace FMOD
{
    public enum RESULT { OK }
}

namespace FMOD.Studio
{
    public class Bus
    {
        private float volume = 1f;

        public RESULT setVolume(float volume)
        {
            this.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            volume = this.volume;
            return RESULT.OK;
        }
    }
}

namespace FMODUnity
{
    public static class RuntimeManager
    {
        private static readonly Dictionary<string, FMOD.Studio.Bus> buses = new Dictionary<string, FMOD.Studio.Bus>();

        /// <summary>
        /// Any path gives a bus here, created on first request and shared afterwards, while FMOD's
        /// RuntimeManager.GetBus throws BusNotFoundException for a path that no loaded bank
        /// defines.
        /// </summary>
        public static FMOD.Studio.Bus GetBus(string path)
        {
            FMOD.Studio.Bus bus;
            if (!buses.TryGetValue(path, out bus))
                buses[path] = bus = new FMOD.Studio.Bus();
            return bus;
        }

        internal static void Reset() { buses.Clear(); }
    }

    public class StudioBankLoader : MonoBehaviour
    {
        public bool Loaded { get; private set; }

        public void Load() { Loaded = true; }
        public void Unload() { Loaded = false; }
    }

    public class StudioEventEmitter : MonoBehaviour
    {
        public string Event = "";

        private bool playing;
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public void Play() { playing = true; }
        public void Stop() { playing = false; }
        public bool IsPlaying() { return playing; }
        public void SetParameter(string name, float value, bool ignoreseekspeed = false) { parameters[name] = value; }
        public void AttachGameobject(GameObject go) { }

        public float GetParameter(string name)
        {
            float value;
            parameters.TryGetValue(name, out value);
            return value;
        }
    }
}
