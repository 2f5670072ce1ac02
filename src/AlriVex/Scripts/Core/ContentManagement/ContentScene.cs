/*
 * Loads or unloads one named scene additively and tracks its progress in a four-state status that
 * ContentSceneGroup polls. SetActive starts an asynchronous operation only from a settled state,
 * and the completion callback moves loading to loaded or unloading to unloaded.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AlriVex
{
    public class ContentScene : MonoBehaviour
    {
        public string sceneName;
        public string folderPath;

        public bool makeActiveScene;

        public Status status;

        private void Start()
        {
            if (string.IsNullOrEmpty(sceneName))
            {
                Debug.LogError("ContentScene doesn't have a scenename set! " + name);
                return;
            }
        }

        /// <summary>
        /// A request made while the scene is loading or unloading, or already in the wanted state,
        /// starts nothing and leaves status unchanged; for example, SetActive(true) while loaded
        /// does nothing.
        /// </summary>
        public void SetActive(bool value)
        {
            AsyncOperation op = null;

            if (value)
            {
                if (status == Status.unloaded)
                {
                    op = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
                    status = Status.loading;
                }
            }
            else
            {

                if (status == Status.loaded)
                {
                    op = SceneManager.UnloadSceneAsync(sceneName);
                    status = Status.unloading;
                }
            }

            if (op != null)
            {
                op.completed += Op_completed;
            }
        }

        /// <summary>
        /// Advances according to the status at completion time, so a scene that was loading becomes
        /// loaded and one that was unloading becomes unloaded.
        /// </summary>
        private void Op_completed(AsyncOperation op)
        {
            if (status == Status.loading)
            {
                status = Status.loaded;
            }
            else if (status == Status.unloading)
            {
                status = Status.unloaded;
            }
        }

        public enum Status
        {
            unloaded,
            unloading,
            loaded,
            loading
        }
    }
}
