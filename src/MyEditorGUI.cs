using UnityEngine;

namespace AlriVex
{
    /// <summary>
    /// This is a base class for our Editor Menus
    /// All the menus inherit from this, and will
    /// report to the level editors script, so that we can run all the GUIs
    /// in 1 place. We used to use each menu having a GUIContents function that
    /// level editor would call, but this mediates that.
    /// </summary>
    public class MyEditorGUI : MonoBehaviour
    {
        protected static float scw;
        protected static float sch;

        /// <summary>
        /// Every live menu registers here. Starting with an empty array lets DisplayEditorGUIs loop
        /// before any menu exists.
        /// </summary>
        protected static MyEditorGUI[] guis = new MyEditorGUI[0];

        public static void DisplayEditorGUIs()
        {
            for (int i = 0; i < guis.Length; i++)
            {
                // Drawn in registration order, so later menus draw on top.
                guis[i].GUIContents();
            }
        }

        void Awake()
        {
            // An override of Init that skips base.Init leaves that menu unregistered and never
            // drawn.
            Init();

            /* this will be overwritten by the editor camera, which has a static resolution*/
            scw = Screen.width;
            sch = Screen.height;
        }

        void OnDestroy()
        {
            // Dropping this stops DisplayEditorGUIs calling into a destroyed menu.
            guis = System.Array.FindAll(guis, g => g != this);
        }

        /* child inherited class will run these functions, do not directly call */
        protected virtual void Init()
        {
            guis = Utilities.AddElementToArray(guis, this);
        }

        public virtual void GUIContents() { }
    }
}
