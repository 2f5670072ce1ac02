using UnityEngine;

/// <summary>
/// This is for selecting a level from the level list. a grid based menu.
/// 
/// n is the index into the array,
/// useful conversions:
/// n % gridWidth == left or right
/// n / gridWidth == up or down
/// 
/// *p is padding
/// </summary>

namespace AlriVex
{
    public class LevelSelectionMenu : MonoBehaviour
    {
        public string[] levelList = new string[0];

        float listWidth;
        float listHeight;

        float wPadding;
        float hPadding;

        public int gridWidth;
        int gridHeight;
        // Use this for initialization
        void Start()
        {
            /* width screen minus padding*/
            listWidth = Screen.width * 0.8f;
            listHeight = Screen.height * 0.8f;

            wPadding = Screen.width * 0.1f;
            hPadding = Screen.height * 0.2f;

            float n = levelList.Length;
            float cols = gridWidth;

            /* double casting so we can round up and get the number of rows*/
            gridHeight = Mathf.CeilToInt(n / cols);
        }

        public string DisplayLevels()
        {
            for (int n = 0; n < levelList.Length; ++n)
            {
                if (GUI.Button(new Rect( /* will pass array size from 0, 1, 2, 0, 1, 2, etc...*/
                    /* this will place the item inside the size of the grid*/
                    (n % gridWidth) * (listWidth / gridWidth) + wPadding,
                    (n / gridWidth) * (listHeight / gridHeight) + hPadding,
                    listWidth / gridWidth,
                    listHeight /gridHeight),
                    levelList[n]))
                {
                    return levelList[n] + ".txt";
                }
            }
            return string.Empty;
        }
    }
}
