/*
 * Base for 3D level props. Each saves its grid placement as a cell coordinate in positionDefault,
 * its rotation in rotationDefault, and its owning grid's GUID in info.parent. PrepSave converts
 * the current transform into that data, and UpdateTransform (run from EntityStart) rebuilds the
 * transform from it. A parent of "-1" means the prop has no grid, and both methods leave it alone.
 */
using UnityEngine;

namespace AlriVex
{         
    public class Prop3D : MonoBehaviour, ILevelEntity
    {
        [System.NonSerialized]
        public EntityInfo info;
        public int prefabID;
        public int PrefabID { get { return prefabID; } set { prefabID = value; } }
        public EntityInfo Info { get { return info; } set { info = value; } }

        [SaveField(0, "TP")]
        public Property<Vector3> positionDefault;
        [SaveField(0,"TR")]
        public Property<Vector3> rotationDefault;

        public bool CanSaveMidGame()
        {
            // Props of this type are never saved mid-game.
            return false;
        }

        public void EntityCreated(LevelImproved level)
        {
        }

        public virtual void EntityStart()
        {
            UpdateTransform();
        }

        public virtual void EntityAfterStart()
        {
         
        }
        /// <summary>
        /// Resets the saved position to zero, with zero as its default.
        /// </summary>
        public virtual void Init()
        {
            positionDefault = new Property<Vector3>(Vector3.zero);
        }

        public virtual void PrepSave()
        {

            if(info.parent.Value == "-1")
            {
                return;
            }

            // Finds the grid from the prop's world position, then reparents under it so
            // localPosition is grid-relative.
            MovableObjectGrid parent = MovableObjectGrid.GetGrid(transform.position);


            if (parent == null)
            {
                Debug.LogError("Prop can't find grid based off position. Make sure the grid and colliders are lined up: " + info.type);
                return;
            }
            info.parent.Value = parent.GUID;
            transform.SetParent(parent.Parent);
            // Local x and z are halved into a cell coordinate stored as x and y. For example,
            // localPosition (4, 0, 6) saves as (2, 3, 0).
            positionDefault.Value = new Vector3(transform.localPosition.x / 2, transform.localPosition.z / 2, 0);
        }
        public virtual void UpdateTransform()
        {
            if (info.parent.Value == "-1")
            {
                return;
            }

            MovableObjectGrid grid = MovableObjectGrid.GetGrid(info.parent.Value);

            // Reverses PrepSave: saved (2, 3) becomes local (4, 0, 6) before being moved into
            // world space.
            Vector3 pos = new Vector3(positionDefault.Value.x * 2, 0, positionDefault.Value.y * 2);

            if (grid)
            {
                pos = grid.Parent.transform.TransformPoint(pos);
                // GetCellPos snaps the world point onto the grid; without a grid the unsnapped
                // local value is used as a world position.
                transform.position = grid.GetCellPos(pos);
                transform.SetParent(grid.Parent);
            }
            else
            {
                transform.position = pos;
            }

            // Saved x, y, z map to Euler x, -z, y, matching the x/z swap used for position.
            transform.rotation = Quaternion.Euler(new Vector3(rotationDefault.Value.x, -rotationDefault.Value.z, rotationDefault.Value.y));
        }



        public virtual void ResetProp()
        {
        }
    }
}
