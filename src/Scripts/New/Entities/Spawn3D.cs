/*
 * Stores a player spawn as a halved 2D position that round-trips through save and start. PrepSave
 * halves local x and z and adds (0.5, 1). EntityStart removes that offset and then places the
 * spawn in the grid found by the saved sign GUID, or at the plain position when no grid is found.
 */
using UnityEngine;

namespace AlriVex
{  
    public class Spawn3D : Prop3D
    {
        [SaveField(11, "PP")]
        public Property<Vector2> playerPosition; 
        [SaveField(12, "PS")]
        public Property<string> signGUID;

        public override void PrepSave()
        {
            // The Vector3 converts implicitly to Vector2, dropping z; local (6, _, 4) is saved as
            // (3.5, 3).
            playerPosition.Value = new Vector3(transform.localPosition.x / 2, transform.localPosition.z / 2, 0);
            playerPosition.Value += new Vector2(.5f, 1f);
        }
        public override void EntityStart()
        {
            playerPosition.Value += new Vector2(-.5f, -1f);

            // A signGUID of "-1" skips both positioning and rotation, leaving the transform as it
            // was loaded.
            if (signGUID.Value == "-1")
            {
                return;
            }

            MovableObjectGrid grid = MovableObjectGrid.GetGrid(signGUID.Value);

            // Doubling undoes the halving done in PrepSave: (3, 2) becomes (6, 0, 4).
            Vector3 pos = new Vector3(playerPosition.Value.x * 2, 0, playerPosition.Value.y * 2);

            if (grid)
            {
                // pos is taken as local to the grid's parent, converted to world space, and
                // snapped by GetCellPos; the spawn is then parented under the grid while keeping
                // its world position.
                pos = grid.Parent.transform.TransformPoint(pos);
                transform.position = grid.GetCellPos(pos);
                transform.SetParent(grid.Parent);
            }
            else
            {
                transform.position = pos;
            }

            // Swaps the axes of the saved rotation and negates z to build the world rotation.
            transform.rotation = Quaternion.Euler(new Vector3(rotationDefault.Value.x, -rotationDefault.Value.z, rotationDefault.Value.y));
        }



    }
}
