/*
 * Walks the levels listed in a ContentData asset and measures each one in a single mode.
 * StartProfiling caches the levels that resolve. A coroutine then, for each level, waits for it to
 * load, moves the player and camera there and enters puzzle mode. It pauses, runs the mode's
 * capture, pauses again and exits puzzle mode. In Performance mode, Start first points the
 * profiler's binary log at logName with the profiler off, so data is written only while
 * CapturePerformance has it switched on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Profiling;

namespace AlriVex
{
    /// <summary>
    /// Goes into Puzzle Mode in each level, and pauses for set duration.
    /// Performance mode can sample frame data.
    /// Report mode can log level data
    /// Screenshot mode can capture in-game screenshots
    /// </summary>
    public class ProfileDude : MonoBehaviour
    {
        public string logName;

        public enum ProfileMode
        {
            Performance,
            Report,
            Screenshots
        }
        public ProfileMode profileMode;

        [SerializeField]
        private int area;

        public ContentData levelData;
        public List<LevelImproved> levels;

        public int framesPerSample;

        public int pauseDuration;
        /// <summary>
        /// Built once in Start from pauseDuration, so changing pauseDuration afterwards has no
        /// effect on the waits.
        /// </summary>
        private WaitForSeconds pauseDuration_WFS;

        public int screenshotWidth = 720;

        public string FirstLevel
        {
            get
            {
                if (levelData)
                {
                    return levelData.GetFirstLevelName();
                }
                return string.Empty;
            }
        }

        public int Area
        {
            get
            {
                return area;
            }
        }

        public bool ProfileDudeEnabled
        {
            get
            {
                // levelData is tested with Unity's object-to-bool conversion, so a destroyed asset
                // counts as missing.
                return isActiveAndEnabled && enabled && levelData && levelData.ContainsLevels();
            }
        }

        public void Start()
        {
            pauseDuration_WFS = new WaitForSeconds(pauseDuration);
            if (profileMode == ProfileMode.Performance)
            {
                StartCoroutine(FirstFrame());
            }
        }

        IEnumerator FirstFrame()
        {
            // The profiler settings are applied only after three yielded frames.
            yield return null;
            yield return null;
            yield return null;
            Profiler.logFile = logName;
            Profiler.enableBinaryLog = true;
            Profiler.enabled = false;
        }

        public void StartProfiling()
        {
            CacheLevels();
            StartCoroutine(RunTheDude());
        }

        /// <summary>
        /// Keeps only entries flagged isLevel that LevelImproved.GetLevel can resolve by name, and
        /// logs the rest. With no levelData, levels keeps whatever it held before.
        /// </summary>
        private void CacheLevels()
        {
            if (levelData == null)
            {
                Debug.LogWarning("No Content data assigned. Assign it in the inspector");
                return;
            }
            levels = new List<LevelImproved>();
            for (int i = 0; i < levelData.objects.Count; i++)
            {
                if (levelData.objects[i].isLevel)
                {
                    LevelImproved level = LevelImproved.GetLevel(levelData.objects[i].name);
                    if (level)
                    {
                        levels.Add(level);
                    }
                    else
                    {
                        Debug.Log("Couldn't find level: " + levelData.objects[i].name);
                    }
                }
            }
        }

        private void GoToLevel(LevelImproved l)
        {
            // Already on this level
            if (l.IsCurrent)
            {
                return;
            }
            // Activates the level, spawns the player, then places the camera at the level's spawn
            // position and rotation.
            LevelImproved.SetActiveLevel(l, true);
            GameManager.SpawnPlayer();
            CameraFollow.SetPosition(l.GetCameraPosition_Spawn, false);
            CameraFollow.SetRotation(l.GetCameraRotation_Spawn, false);
        }

        IEnumerator RunTheDude()
        {
            for (int i = 0; i < levels.Count; i++)
            {
                LevelImproved level = levels[i];
                // Polls once per frame, so the run does not move on until this level reports
                // loaded.
                while (level.status != LevelImproved.Status.loaded)
                {
                    Debug.Log("waiting for :" + level.filename);
                    yield return null;
                }
                GoToLevel(level);
                // Let things load
                yield return null;
                PuzzleMode.EnterPuzzleMode(true);
                yield return pauseDuration_WFS;
                switch (profileMode)
                {
                    case ProfileMode.Performance:
                        // Performance is awaited as a nested coroutine, so the second pause starts
                        // only after framesPerSample frames. Report and Screenshots are plain
                        // calls that return within this frame.
                        yield return CapturePerformance();
                        break;
                    case ProfileMode.Report:
                        CaptureReport(level);
                        break;
                    case ProfileMode.Screenshots:
                        CaptureScreenshot();
                        break;
                }
                yield return pauseDuration_WFS;
                PuzzleMode.ExitPuzzleMode(true);
            }
            // After every level has been visited, binary logging is switched off and the log file
            // name is cleared.
            if(profileMode == ProfileMode.Performance)
            {
                Profiler.enableBinaryLog = false;
                Profiler.logFile = string.Empty;
            }
        }

        IEnumerator CapturePerformance()
        {
            Debug.Log("Enable");
            Profiler.enabled = true;
            // Counts yielded frames: a framesPerSample of 60 keeps the profiler on for 60 frames,
            // while 0 or less switches it off in the same frame.
            int frame = 0;
            while (frame < framesPerSample)
            {
                frame++;
                yield return null;
            }
            Debug.Log("Disable");
            Profiler.enabled = false;
        }

        private void CaptureReport(LevelImproved level)
        {
            Debug.Log(level.GetReport());
        }

        private void CaptureScreenshot()
        {
            // The screenshot path is prefixed with the content name, or with Misc when contentName
            // is empty.
            string s = "Misc";
            if (!string.IsNullOrEmpty(levelData.contentName))
            {
                s = levelData.contentName;
            }
            ScreenshotTaker.CaptureScreenshot(s + "/" + ScreenshotTaker.GetScreenshotName(), screenshotWidth);
        }
    }
}
