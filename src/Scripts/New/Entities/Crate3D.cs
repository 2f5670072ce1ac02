/*
 * Keeps the movable-object grid cell under a crate marked: it is marked in use when the entity
 * starts and empty before the crate is saved. The grid is looked up from the crate's world
 * position each time.
 */
using UnityEngine;

namespace AlriVex
{
    public class Crate3D : Prop3D
    {
        public MovableObjectWorld movableObject;
        public override void UpdateTransform()
        {
            base.UpdateTransform();

        }


        public override void PrepSave()
        {
            base.PrepSave();

            // Freeing the cell at save time leaves the grid empty where the crate stood; when no
            // grid is found at this position, the Unity null check skips the step.
            MovableObjectGrid grid = MovableObjectGrid.GetGrid(transform.position);

            if (grid)
            {
                grid.SetCellType(transform.position, MovableObjectGrid.CellType.empty);
            }
        }
        public override void EntityStart()
        {
            base.EntityStart();

            //Mark the cell under the crate as in use
            MovableObjectGrid grid = MovableObjectGrid.GetGrid(transform.position);
            if (grid)
            {
                grid.SetCellType(transform.position, MovableObjectGrid.CellType.inUse);
            }
        }
    }
}
