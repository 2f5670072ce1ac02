/*
 * Groups the child scenes, content data and effects that make up one content area and switches
 * them on or off together. ContainsCode reports which area codes the group serves, and the
 * level-name helpers ask its ContentData entries in list order. The SetActive coroutine loads or
 * unloads each child ContentScene one at a time, waiting on each scene's status before moving to
 * the next. Once the scenes settle, it may hand one scene to ContentManager to be made active,
 * then fades the post-process volume toward full or zero weight.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;

namespace AlriVex
{
    public class ContentSceneGroup : MonoBehaviour
    {
        /// <summary>
        /// Pause in seconds added after each child scene settles during SetActive.
        /// </summary>
        public const float WAIT_INTERVAL = 0.1f;

        public bool isActive;

        //Attention!!! Affect searching, so that every ID has to be unique
        public int myCode;

        [Tooltip("Use this level as the current level when saving")]
        public string alternateSpawnOverride;

        /// <summary>
        /// Extra area codes this group answers to besides myCode.
        /// </summary>
        [SerializeField]
        private List<int> codes;
        public List<string> areaNames;

        public List<ContentData> contentData;

        public ShaderVariantCollection shaders;
        public PostProcessVolume postProcess;

        private List<ContentScene> scenes;

        /// <summary>
        /// Shared by all groups and created on the first SetActive call that changes state, so one
        /// WaitForSeconds object is reused.
        /// </summary>
        private static WaitForSeconds waitInterval;

        public GameObject surveyObject;
        public GameObject[] achievementTriggers;

        /// <summary>
        /// A group whose GameObject is inactive in the hierarchy claims no code, not even its own
        /// myCode.
        /// </summary>
        public bool ContainsCode(int code)
        {
            if (gameObject.activeInHierarchy)
            {
                if (myCode == code || codes.Contains(code))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first non-empty name from the ContentData entries in list order, or an empty
        /// string if none of them gives one.
        /// </summary>
        public string GetProperLevelname(string levelname)
        {
            for (int i = 0; i < contentData.Count; i++)
            {
                ContentData data = contentData[i];
                string name = data.GetProperLevelName(levelname);

                if (!string.IsNullOrEmpty(name))
                {
                    return name;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Only the first ContentData entry is consulted; an empty list gives an empty string.
        /// </summary>
        public string GetFirstLevelname()
        {
            if (contentData.Count > 0)
            {
                return contentData[0].GetFirstLevelName();
            }

            return string.Empty;
        }

        /// <summary>
        /// Does nothing when value already matches isActive, so repeated requests for the same
        /// state finish at once.
        /// </summary>
        public IEnumerator SetActive(bool value)
        {
            if (value != isActive)
            {
                isActive = value;

                ContentScene makeActive = null;

                if (surveyObject && ContentManager.instance.useSurvey)
                {
                    surveyObject.SetActive(value);
                }

                if (achievementTriggers != null)
                {
                    for (int i = 0; i < achievementTriggers.Length; i++)
                    {
                        achievementTriggers[i].SetActive(value);
                    }
                }

                // Child scenes are gathered once, on the first call that changes state, and the
                // list is reused afterwards.
                if (scenes == null)
                {
                    scenes = new List<ContentScene>(GetComponentsInChildren<ContentScene>());
                }

                if (waitInterval == null)
                {
                    waitInterval = new WaitForSeconds(WAIT_INTERVAL);
                }

                if (isActive && shaders && !shaders.isWarmedUp)
                {
                    // warm up here, nothing yet since this doesn't happen in actual game anyway
                }

                // Scenes are handled in child order; each one is waited on until it leaves loading
                // or unloading, then followed by the fixed pause. When deactivating, makeActive
                // stays null.
                for (int i = 0; i < scenes.Count; i++)
                {
                    ContentScene scene = scenes[i];
                    if (scene.makeActiveScene && isActive)
                    {
                        makeActive = scene;
                    }

                    scene.SetActive(value);

                    // hard load; wait until this scene is loaded to continue
                    while (scene.status == ContentScene.Status.loading ||
                        scene.status == ContentScene.Status.unloading)
                    {
                        yield return null;
                    }

                    yield return waitInterval;
                }

                // If several scenes set makeActiveScene, the last one in child order is chosen.
                if (makeActive)
                {
                    ContentManager.MakeSceneActiveWhenAvailable(SceneManager.GetSceneByName(makeActive.sceneName));
                }

                if (postProcess)
                {
                    // MoveTowards steps by Time.deltaTime each frame, so the weight changes at one
                    // unit per second; a fade from 0 to 1 takes about one second, and the loop
                    // ends once the weight equals the target exactly.
                    float tar = isActive ? 1 : 0;
                    while (postProcess.weight != tar)
                    {
                        postProcess.weight = Mathf.MoveTowards(postProcess.weight, tar, Time.deltaTime);
                        yield return null;
                    }
                }
            }
        }
    }
}
