/*
 * Divides a horizontal area into square cells and records which cells are blocked or in use, so
 * movable objects can be snapped to cell positions and kept from overlapping. The grid's transform
 * position is the centre of cell (0,0). Cells run along +x for gridCountX columns and along +z for
 * gridCountY rows. Cell states are stored sparsely in a dictionary keyed by the flat index y *
 * gridCountX + x, and a missing key means empty. Every enabled grid adds itself to a static list,
 * and the static lookups return the first grid in that list whose area contains a point. The
 * nested dictionary copies its entries into two parallel lists before Unity serializes it and
 * rebuilds itself from them afterwards, so cell states are saved with the component.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Type = System.Type;

namespace AlriVex
{
    public class MovableObjectGrid : MonoBehaviour
    {
        public int gridCountX;
        public int gridCountY;
        [Tooltip("The size of each cell in unity meters")]
        public int cellDimensions;
        public DictionaryOfIntAndCelltype cells;
        public LayerMask groundmask;
        public string GUID;

        /// <summary>
        /// Holds grids in the order they were enabled; where grids overlap, the one enabled
        /// earliest is found first.
        /// </summary>
        private static List<MovableObjectGrid> grids = new List<MovableObjectGrid>();

        public void OnEnable()
        {
            grids.Add(this);
        }

        public void OnDisable()
        {
            grids.Remove(this);
        }

        public Transform Parent
        {
            get
            {
                return this.transform.parent;
            }
        }

        public int CellSize
        {
            get
            {
                // Counts only the stored (non-empty) cells, not the grid dimensions.
                return cells == null ? 0 : cells.Count;
            }
        }

        public int GridSize
        {
            get
            {
                return this.gridCountX * this.gridCountY;
            }
        }

        public void Generate()
        {
            cells = new DictionaryOfIntAndCelltype();
        }

        public bool InRange(Vector3 pos)
        {
            // The area starts half a cell before the origin because the origin is the centre of
            // cell (0,0). Example: origin (10,0,20), cellDimensions 2, gridCountX 3 and gridCountY
            // 2 accept x in [9,15) and z in [19,23). The y value is ignored.
            float halfSize = cellDimensions * 0.5f;
            Vector3 position = new Vector3(this.transform.position.x, 0, this.transform.position.z);
            
            if(pos.x >= position.x - halfSize && pos.x < position.x - halfSize + gridCountX * cellDimensions 
                && pos.z >= position.z - halfSize && pos.z < position.z - halfSize + gridCountY * cellDimensions)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null when no enabled grid contains the point.
        /// </summary>
        public static MovableObjectGrid GetGrid(Vector3 pos)
        {
            for(int i = 0; i < grids.Count; i++)
            {
                if(grids[i].InRange(pos))
                {
                    return grids[i];
                }
            }

            return null;
        }

        public static MovableObjectGrid GetGrid(string guid)
        {
            for (int i = 0; i < grids.Count; i++)
            {
                if (grids[i].GUID == guid)
                {
                    return grids[i];
                }
            }

            return null;
        }

        public static Vector3 GetCellPos_ForClosestGrid(Vector3 pos)
        {
            MovableObjectGrid grid = GetGrid(pos);

            if(grid)
                return grid.GetCellPos(pos);

            Debug.LogWarning("Movable Object not in range of grid!!");
            
            return Vector3.zero;
        }

        public static CellType GetCellType_ForClosestGrid(Vector3 pos)
        {
            MovableObjectGrid grid = GetGrid(pos);

            if(grid)
                return grid.GetCellType(pos);

            // Points outside every grid count as blocked, so nothing can be placed there.
            return CellType.blocked;
        }

        public static void SetCellType_ForClosestGrid(Vector3 pos, CellType type)
        {
            MovableObjectGrid grid = GetGrid(pos);

            if (grid)
                grid.SetCellType(pos, type);
        }

        public Vector3 GetCellPos(Vector3 pos)
        {
            Int2 coords = GetCellCoords(pos);
            // The cell's point uses the grid's own y until the raycast below finds ground.
            Vector3 cellPos = transform.position + new Vector3(coords.x * cellDimensions, 0f, coords.y * cellDimensions);

            RaycastHit hit;
            // The ray starts half a cell up and half a cell along +x and +z from the cell point,
            // and casts down 30 units against groundmask. If nothing is hit, y is left as it is.
            if(Physics.Raycast(cellPos + Vector3.one * (cellDimensions * 0.5f), Vector3.down, out hit, 30.0f, groundmask))
            {
                cellPos.y = hit.point.y;
            }

            return cellPos;
        }

        public CellType GetCellType(Vector3 pos)
        {
            Int2 coords = GetCellCoords(pos);
            return GetCellType(GetCellIndex(coords.x, coords.y));
        }

        public CellType GetCellType(int index)
        {
            // Creates the dictionary on first use when nothing has been generated or deserialized.
            if (cells == null)
                Generate();

            CellType cellType;
            if (cells.TryGetValue(index, out cellType))
                return cells[index];

            // no index found, cell is not touched
            return CellType.empty;
        }

        public void SetCellType(Vector3 pos, CellType type)
        {
            Int2 coords = GetCellCoords(pos);
            SetCellType(GetCellIndex(coords.x, coords.y), type);
        }

        /// <summary>
        /// Keeps the invariant that empty is never stored: setting empty removes the key, and any
        /// other state is added or overwritten.
        /// </summary>
        public void SetCellType(int index, CellType type)
        {
            if (cells.ContainsKey(index))
            {
                if (type == CellType.empty)
                    cells.Remove(index);
                else
                    cells[index] = type;
            }
            else
            {
                // don't bother waisting space for an empty cell since empty is the default
                if (type != CellType.empty)
                    cells.Add(index, type);
            }
        }

        // pos is converted from world space to local space and the converted into cell coords
        private Int2 GetCellCoords(Vector3 pos)
        {
            // Worked example with origin (10,0,20) and cellDimensions 2: pos (13.1,_,21.2) gives
            // local (3.1,1.2), which divides to (1.55,0.6) and rounds to (2,1). GetCellIndex(2,1)
            // with gridCountX 3 is then 5. RoundToInt rounds exact halves to the even integer.
            Vector3 localPos = pos - transform.position;
            Int2 result = new Int2()
            {
                x = Mathf.RoundToInt(localPos.x / cellDimensions),
                y = Mathf.RoundToInt(localPos.z / cellDimensions)
            };

            return result;
        }

        public int GetCellIndex(int x, int y)
        {
            // Row-major index. The coordinates are not range-checked, so a pair outside the grid
            // can map onto another cell's index.
            return y * gridCountX + x;
        }

        [System.Serializable]
        public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
        {
            [SerializeField]
            private List<TKey> keys = new List<TKey>();

            [SerializeField]
            private List<TValue> values = new List<TValue>();

            public SerializableDictionary()
            {
            }

            public void OnBeforeSerialize()
            {
                // Copies the live entries into the serialized lists, since Unity does not
                // serialize Dictionary contents itself.
                this.keys.Clear();
                this.values.Clear();
                foreach (KeyValuePair<TKey, TValue> entry in this)
                {
                    this.keys.Add(entry.Key);
                    this.values.Add(entry.Value);
                }
            }

            public void OnAfterDeserialize()
            {
                base.Clear();
                // Unequal list lengths mean the key or value type did not serialize, and this
                // throws instead of pairing the wrong entries.
                if (this.keys.Count != this.values.Count)
                {
                    throw new Exception("there are " + this.keys.Count + " keys and " + this.values.Count + " values after deserialization. Make sure that both key and value types are serializable.");
                }
                for (int i = 0; i < this.keys.Count; i++)
                {
                    base.Add(this.keys[i], this.values[i]);
                }
            }
        }

        /// <summary>
        /// Gives the generic dictionary a closed, non-generic type so the cells field can be
        /// serialized.
        /// </summary>
        [Serializable]
        public class DictionaryOfIntAndCelltype : SerializableDictionary<int, CellType> { }

        public enum CellType
        {
            empty,
            blocked,
            inUse
        }

        private struct Int2
        {
            public int x, y;
            private Int2(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }
    }
}
