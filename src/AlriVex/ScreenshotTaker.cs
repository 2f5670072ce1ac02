using UnityEngine;

namespace AlriVex
{
    // Reads the screen, scales it down to a width and saves it as a PNG under SaveSystem.PathToScreenshots.
    public static class ScreenshotTaker
    {
        public static void CaptureScreenshot(string path, int width)
        {
            int screenWidth = Screen.width;
            int screenHeight = Screen.height;
            Texture2D tex = new Texture2D(screenWidth, screenHeight, TextureFormat.RGB24, false);

            tex.ReadPixels(new Rect(0, 0, screenWidth, screenHeight), 0, 0);
            tex.Apply();

            float percent = 1;
            if (screenWidth > width)
                percent = (float)width / (float)screenWidth;
            Texture2D resized = Utilities.ResizeTexture(tex, Utilities.ImageFilterMode.Average, percent);

            SaveSystem.SaveScreenshot(path, resized.EncodeToPNG());
            GameObject.Destroy(tex);
            GameObject.Destroy(resized);
        }

        // One screenshot per level
        public static string GetScreenshotName()
        {
            return LevelImproved.current.filename;
        }
    }
}
