/*
 * Places a level entity from its saved default position, scaling x and y by 30 into local x and z
 * and keeping the local height. Most lifecycle hooks are empty; EntityStart only positions the
 * object, and CanSaveMidGame returns false.
 */
using UnityEngine;

namespace AlriVex
{
    public class SignGroup3D : MonoBehaviour, ILevelEntity
    {
        /// <summary>
        /// NonSerialized keeps this out of Unity's scene and prefab data, so it holds a value only
        /// while the game runs.
        /// </summary>
        [System.NonSerialized]
        public EntityInfo info;
        public int prefabID;
        public int PrefabID { get { return prefabID; } set { prefabID = value; } }
        public EntityInfo Info { get { return info; } set { info = value; } }

        [SaveField(0, "TP")]
        public Property<Vector3> positionDefault;
        public bool CanSaveMidGame()
        {
            return false;
        }

        public void EntityCreated(LevelImproved level)
        {
        }

        public void EntityAfterStart()
        {
        }

        public void EntityStart()
        {
            UpdateTransform();
        }

        public void Init()
        {
        }

        public void PrepSave()
        {
        }
        public void UpdateTransform()
        {
            // For example, positionDefault (1, 2) gives a local position of (30, current y, 60).
            transform.localPosition = new Vector3(positionDefault.Value.x * 30, transform.localPosition.y, positionDefault.Value.y * 30);
        }
    }
}
