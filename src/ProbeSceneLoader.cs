using UnityEngine;
using UnityEngine.SceneManagement;

/**
 * @brief Class that is used to test that loading levels can be loaded through loadSceneAsync and Unloaded through unloadSceneAsync
 *  
 */
public class ProbeSceneLoader : MonoBehaviour
{

    //A list of sample levels
    public string sceneA;
    public string sceneB;
    public string sceneC;

    void Start()
    {

    }
    //Display the buttons and the name of the level that each button is associated with
    public void OnGUI()
    {
        //When the button scene A is pressed, then load in the level
        if (GUILayout.Button("Load Scene A"))
        {
            Load(sceneA);
        }
        //When the button scene B is pressed, then load in the level
        if (GUILayout.Button("Load Scene B"))
        {
            Load(sceneB);
        }
        //When the button scene C is pressed, then load in the level
        if (GUILayout.Button("Load Scene C"))
        {
            Load(sceneC);
        }

        //When the button scene A is pressed, then unload in the level
        if (GUILayout.Button("Unload Scene A"))
        {
            Unload(sceneA);
        }
        //When the button scene B is pressed, then unload in the level
        if (GUILayout.Button("Unload Scene B"))
        {
            Unload(sceneB);
        }
        //When the button scene C is pressed, then unload in the level
        if (GUILayout.Button("Unload Scene C"))
        {
            Unload(sceneC);
        }
        //Set scene A as the active scene
        if (GUILayout.Button("Scene A active"))
        {
            SetActive(sceneA);
        }
        //Set scene B as the active scene
        if (GUILayout.Button("Scene B active"))
        {
            SetActive(sceneB);
        }
        //Set scene C as the active scene
        if (GUILayout.Button("Scene C active"))
        {
            SetActive(sceneC);
        }
    }
    //Function to change which level is set as active
    public void SetActive(string name)
    {
        Scene scene = SceneManager.GetSceneByName(name);
        SceneManager.SetActiveScene(scene);
    }
    //Function to load in a level additively
    public void Load(string name)
    {
        SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
    }
    //Function to unload in a level
    public void Unload(string name)
    {
        SceneManager.UnloadSceneAsync(name);
    }
}
