/*
 * Public entry points that load a scene by name through SceneManager or quit the application.
 */
using UnityEngine;

namespace AlriVex
{
    public class MainMenu : MonoBehaviour
    {
        public void LoadScene(string sceneName)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
        }

        public void Quit()
        {
            Application.Quit();
        }
    }
}
