/*
 * A Unity asset that stores a named content set: bounds, object entries with positions and savable
 * and level flags, and lists of audio and parameter source strings. Each query method scans
 * objects in list order and looks only at entries flagged as levels. Lookups that find nothing
 * return string.Empty, not null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlriVex
{
    [CreateAssetMenu(fileName = "ContentData", menuName = "Ped/ContentData", order = 1)]
    public class ContentData : ScriptableObject
    {
        public string contentName;
        public Bounds bounds;
        public List<ObjectData> objects;
        public List<string> audioSources;
        public List<string> paramSources;

        public int LevelCount()
        {
            int count = 0;
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i].isLevel)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Compares names exactly, so case matters. GetProperLevelName is the case-insensitive
        /// lookup.
        /// </summary>
        public bool ContainsLevelName(string name)
        {
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i].isLevel && objects[i].name == name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds a level by name ignoring case and returns its stored spelling, so "forest" returns
        /// "Forest". The lowering uses the current culture.
        /// </summary>
        public string GetProperLevelName(string name)
        {
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i].isLevel && objects[i].name.ToLower() == name.ToLower())
                {
                    return objects[i].name;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Takes the first level in list order, so reordering objects changes the result.
        /// </summary>
        public string GetFirstLevelName()
        {
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i].isLevel)
                {
                    return objects[i].name;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Gives the same answer as LevelCount() &gt; 0 but stops at the first level it finds.
        /// </summary>
        public bool ContainsLevels()
        {
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i].isLevel)
                {
                    return true;
                }
            }
            return false;
        }

        [System.Serializable]
        public class ObjectData
        {
            public string name;
            public Vector3 pos;
            public bool isSavable;
            public bool isLevel;

            public ObjectData(string name, Vector3 pos, bool isSavable, bool isLevel)
            {
                this.name = name;
                this.pos = pos;
                this.isSavable = isSavable;
                this.isLevel = isLevel;
            }
        }
    }
}
