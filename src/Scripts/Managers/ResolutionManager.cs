/*
 * A lazily built shared instance: the first read of Instance takes the display resolution, then
 * splits Screen.resolutions into a fullscreen list and a windowed list. SetResolution,
 * GetResolutionList and GetResolutionIndex all index the same list chosen by the fullscreen flag,
 * so an index from the string list selects the matching resolution. The lists change only when
 * InitResolutions runs again; UpdateDisplayResolution alone leaves them as they were.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlriVex
{
    // The resolutions the options menu offers: all of Screen.resolutions in fullscreen,
    // those that fit on the display in a window.
    public class ResolutionManager
    {
        private static ResolutionManager instance;

        private Resolution displayResolution;
        private List<Resolution> fullscreenResolutions = new List<Resolution>();
        private List<Resolution> windowedResolutions = new List<Resolution>();

        public static ResolutionManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ResolutionManager();
                    instance.UpdateDisplayResolution();
                    instance.InitResolutions();
                }
                return instance;
            }
        }

        public void UpdateDisplayResolution()
        {
            displayResolution = Screen.currentResolution;
        }

        public void InitResolutions()
        {
            Resolution[] screenRes = Screen.resolutions;
            fullscreenResolutions.Clear();
            windowedResolutions.Clear();

            for (int i = 0; i < screenRes.Length; i++) {
                fullscreenResolutions.Add(screenRes[i]);
                // With a 1920×1080 display, 2560×1440 goes only to the fullscreen list, while
                // 1920×1080 goes to both.
                if (screenRes[i].width <= displayResolution.width && screenRes[i].height <= displayResolution.height)
                    windowedResolutions.Add(screenRes[i]);
            }
        }

        public void SetResolution(int index, bool fullscreen)
        {
            // An index outside the chosen list throws ArgumentOutOfRangeException.
            Resolution res = GetResolutions(fullscreen)[index];
            Screen.SetResolution(res.width, res.height, fullscreen);
        }

        public void SetFullScreen(bool fullscreen)
        {
            Screen.fullScreen = fullscreen;
        }

        public List<string> GetResolutionList(bool fullscreen)
        {
            List<Resolution> resolutions = GetResolutions(fullscreen);
            List<string> list = new List<string>(resolutions.Count);

            for (int i = 0; i < resolutions.Count; i++)
                list.Add(resolutions[i].width + "x" + resolutions[i].height);

            return list;
        }

        // The current screen size in the list, else the largest in it
        public int GetResolutionIndex(bool fullscreen)
        {
            List<Resolution> resolutions = GetResolutions(fullscreen);

            for (int i = 0; i < resolutions.Count; i++) {
                if (resolutions[i].width == Screen.width && resolutions[i].height == Screen.height)
                    return i;
            }
            // When nothing matches, the last index is returned; an empty list gives -1.
            return resolutions.Count - 1;
        }

        private List<Resolution> GetResolutions(bool fullscreen)
        {
            return fullscreen ? fullscreenResolutions : windowedResolutions;
        }
    }
}
