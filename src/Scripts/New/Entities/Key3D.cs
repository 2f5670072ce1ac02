/*
 * Marks the key's grid cell in use on start and frees it at save, and hides destroyed keys. Its
 * saved default position is shifted by half a unit: PrepSave adds (0.5, 0.5, 0) and
 * UpdateTransform removes it before base positioning, so the two calls must alternate.
 */
using UnityEngine;

namespace AlriVex
{
    public class Key3D : Prop3D
    {
        [SaveField(10, "ID")]
        public Property<bool> isDestroyed;

        [SaveField(11, "IG")]
        public Property<bool> grabbed;

        public MovableObjectWorld movableObject;

        public override void PrepSave()
        {
            base.PrepSave();
            MovableObjectGrid grid = MovableObjectGrid.GetGrid(transform.position);

            if (grid)
            {
                grid.SetCellType(transform.position, MovableObjectGrid.CellType.empty);
            }

            // For example, a default of (3, 4, 0) is saved as (3.5, 4.5, 0); grabbed is cleared so
            // a reload never starts with the key held.
            positionDefault.Value += new Vector3(.5f, .5f, 0);
            grabbed.Value = false;
        }
        public override void UpdateTransform()
        {
            // Removes the save offset; two calls without a PrepSave in between would shift the key
            // by a full unit.
            positionDefault.Value += new Vector3(-.5f, -.5f, 0);
            base.UpdateTransform();

        }
        public override void EntityStart()
        {
            base.EntityStart();

            MovableObjectGrid grid = MovableObjectGrid.GetGrid(transform.position);

            if (grid)
            {
                grid.SetCellType(transform.position, MovableObjectGrid.CellType.inUse);
            }


            // Destroyed keys stay in the level data, but their object is deactivated at start.
            gameObject.SetActive(!isDestroyed.Value);
        }


    }
}
