/*
 * Exposes master-volume and mute-all entry points, mostly static so callers need no instance;
 * GetMasterVolume returns 0 and IsMutingAll returns false.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace AlriVex
{
    public class AudioManager : MonoBehaviour
    {
        public static float GetMasterVolume()
        {
            return 0;
        }

        public static bool IsMutingAll()
        {
            return false;
        }

        public void SetMasterVolume(float volume)
        {

        }

        public static void MuteAll(bool value)
        {

        }
    }
}
