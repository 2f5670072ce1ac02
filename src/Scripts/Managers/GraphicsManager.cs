using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace AlriVex
{
    public class GraphicsManager : MonoBehaviour
    {
        private static GraphicsManager instance;

        private void Awake()
        {
            // The last GraphicsManager to wake becomes the instance; the static members here never
            // read it.
            instance = this;
        }

        #region Console Commands

        [ConsoleCommand("GraphicsPreset_Get")]
        public static string GetAvailablePresetLevels()
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < QualitySettings.names.Length; i++) {

                sb.Append(i);
                sb.Append(" : ");
                // The active preset is upper-cased so it stands out in the console list.
                if (QualitySettings.GetQualityLevel() == i)
                    sb.Append(QualitySettings.names[i].ToUpper());
                else
                    sb.Append(QualitySettings.names[i]);

                // Each entry ends with CRLF, giving one preset or resolution per console line.
                sb.Append("\r\n");
            }

            return sb.ToString();
        }

        public static int GetPresetLevels()
        {
            return QualitySettings.GetQualityLevel();
        }

        [ConsoleCommand("ScreenResolution_Get")]
        public static string GetScreenResolutionPrinted()
        {
            Resolution[] screenRes = Screen.resolutions;
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < screenRes.Length; i++) {
                Resolution item = screenRes[i];

                sb.Append(i);
                sb.Append(" : ");
                sb.Append(item.width);
                sb.Append("x");
                sb.Append(item.height);
                sb.Append("\r\n");
            }

            return sb.ToString();
        }

        public static int GetAntiAliasingLevel()
        {
            //0 : None 
            //1: 2x 
            //2 : 4x 
            //3 : 8x 

            if (QualitySettings.antiAliasing == 0)
                return 0;

            if (QualitySettings.antiAliasing == 2)
                return 1;

            if (QualitySettings.antiAliasing == 4)
                return 2;

            // Any value other than 0, 2 or 4 maps to level 3, so 8 returns 3.
            return 3;
        }

        public static int GetVSyncCount()
        {
            //0 - Don't sync
            //1 - Sync every vBlank 
            //2 - Sync every second vBlank
            return QualitySettings.vSyncCount;
        }

        public static float GetShadowDistance()
        {
            return QualitySettings.shadowDistance;
        }

        public static int GetTextureResolutionLevel()
        {
            // 0 : full res - high quality textures
            // 1 : half  res - medium quality textures
            // 2 : quad res - low quality textures

            return QualitySettings.masterTextureLimit;
        }

        public static bool ShowFPS()
        {
            // This always returns false, whatever SetShowFPS was given.
            return false;
        }

        public static bool IsFullscreen()
        {
            return Screen.fullScreen;
        }

        //Changes the overall graphics to a preset given a level between 0-3
        [ConsoleCommand("GraphicsPreset_Set")]
        public static void SetPresetLevel(int level)
        {
            // Passing true also applies the expensive changes, such as anti-aliasing, immediately.
            QualitySettings.SetQualityLevel(level, true);
        }

        //Changes the screen resolution to the screen resolution specified given in index positions 0...n   
        [ConsoleCommand("ScreenResolution_Set")]
        public static void SetScreenResolution(int screenResIndex)
        {
            Resolution[] screenRes = Screen.resolutions;

            // An out-of-range index is ignored, and the current fullscreen mode is kept when the
            // size changes.
            if (screenResIndex < screenRes.Length && screenResIndex >= 0)
                Screen.SetResolution(screenRes[screenResIndex].width, screenRes[screenResIndex].height, Screen.fullScreen);
        }

        //Set the screen to be fullscreen
        [ConsoleCommand("Fullscreen")]
        public static void SetFullscreen(bool value)
        {
            Screen.fullScreen = value;
        }

        //Set the level of AntiAniasing, a resource intensive operation that smooths pixel jaggidness
        public static void SetAntiAliasingLevel(int value)
        {
            //0 : None 
            //1: 2x 
            //2 : 4x 
            //3 : 8x 
            if (value == 0)
                QualitySettings.antiAliasing = 0;
            // The checks are separate ifs and only one value can match; a value outside 0 to 3
            // leaves anti-aliasing unchanged.
            if (value == 1)
                QualitySettings.antiAliasing = 2;
            if (value == 2)
                QualitySettings.antiAliasing = 4;
            if (value == 3)
                QualitySettings.antiAliasing = 8;
        }

        //Set the vSync Count
        [ConsoleCommand("VSync")]
        public static void SetVSyncCount(int count)
        {
            Debug.Log("Set vSync count " + count);
            //0 - Don't sync
            //1 - Sync every vBlank 
            //2 - Sync every second vBlank
            QualitySettings.vSyncCount = count;
        }

        //Sets how far away a shadow is rendered. Different from shadow quality
        public static void SetShadowDistance(float distance)
        {
            QualitySettings.shadowDistance = distance;
        }

        //Set the texture resolution leve
        public static void SetTextureResolutionLevel(int level)
        {
            // 0 : full res - high quality textures
            // 1 : half  res - medium quality textures
            // 2 : quad res - low quality textures

            QualitySettings.masterTextureLimit = level;
        }

        public static void SetShowFPS(bool value)
        {

        }

        #endregion
    }
}
