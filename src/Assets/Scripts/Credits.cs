/*
 * Draws a texture rolling up the screen once PlayCredits is called. Escape quits only after
 * EnableQuit is called; the two flags are set independently.
 */
using UnityEngine;

namespace AlriVex
{
    // The end credits: a texture rolled up the screen; once quitting is enabled, Escape quits the game.
    public class Credits : MonoBehaviour
    {
        public Texture2D texture;
        public float rollTime = 60f;
        bool play;
        bool canQuit;
        float startTime;

        public void PlayCredits()
        {
            play = true;
            startTime = Time.time;
        }

        public void EnableQuit()
        {
            canQuit = true;
        }

        void Update()
        {
            if (canQuit && Input.GetKeyDown(KeyCode.Escape))
                Application.Quit();
        }

        void OnGUI()
        {
            if (!play)
                return;

            if (texture)
            {
                // Scales the texture to the screen width and keeps its aspect: a 1024×2048 texture
                // on a 1920-wide screen draws 3840 tall.
                float height = Screen.width * texture.height / (float)texture.width;
                // The top edge moves from the bottom of the screen to -height over rollTime
                // seconds. Lerp clamps, so it stays off the top after that.
                float y = Mathf.Lerp(Screen.height, -height, (Time.time - startTime) / rollTime);
                GUI.DrawTexture(new Rect(0, y, Screen.width, height), texture);
            }

            if (canQuit)
                GUI.Label(new Rect(20, Screen.height - 40, 300, 30), "Press Esc to quit");
        }
    }
}
