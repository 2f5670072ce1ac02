using System;
using UnityEngine;

namespace AlriVex
{
  public class Cell
  {
    public int index;
  }

  // The painted cells of a sign group (0 empty, 1 sign, 2 sign left unfilled). The border pieces go in the
  // ring of cells around the sign; the fillers cover the cells of value 1.
  public class SignShape
  {
    private static readonly int[] dx = new int[] { 1, 0, -1, 0 };

    private static readonly int[] dy = new int[] { 0, 1, 0, -1 };

    private static readonly Vector3[] dirs = new Vector3[] { Vector3.right, Vector3.up, Vector3.left, Vector3.down };

    private int[] cells;

    private bool[] used;

    private int width;

    private int height;

    public SignShape(int[] cells, int width)
    {
      this.cells = cells;
      this.width = width;
      this.height = cells.Length / width;
      this.used = new bool[cells.Length];
    }

    public void SetCell(int x, int y, int value)
    {
      if (x >= 0 && y >= 0 && x < this.width && y < this.height)
      {
        this.cells[x + y * this.width] = value;
      }
    }

    private bool IsSign(int x, int y)
    {
      return x >= 0 && y >= 0 && x < this.width && y < this.height && this.cells[x + y * this.width] != 0;
    }

    private bool IsFree(int x, int y, int value)
    {
      // Only the upper bounds are checked; callers step only right and up from a cell inside the
      // grid.
      return x < this.width && y < this.height && this.cells[x + y * this.width] == value && !this.used[x + y * this.width];
    }

    // The cell on the left of the unit step from corner point (x, y) in direction d; d + 3 gives the one on its right.
    private static int LeftX(int d)
    {
      return (d % 4 == 1 || d % 4 == 2) ? -1 : 0;
    }

    private static int LeftY(int d)
    {
      return (d % 4 == 2 || d % 4 == 3) ? -1 : 0;
    }

    // What the outline does after the step from (x, y) in direction d: 1 turns left (corner), -1 right (inner corner), 0 goes on.
    private int Turn(int x, int y, int d)
    {
      x += dx[d];
      y += dy[d];
      if (!this.IsSign(x + LeftX(d), y + LeftY(d)))
      {
        return 1;
      }
      return this.IsSign(x + LeftX(d + 3), y + LeftY(d + 3)) ? -1 : 0;
    }

    // Walks every outline anticlockwise (sign on the left) and at each turn emits the edge along the run just walked
    // and the corner, both at the ring cell of that turn, with the direction walked.
    public void MakeEdges(SignGroup group)
    {
      bool[] done = new bool[this.cells.Length * 4];
      for (int i = 0; i < done.Length; i++)
      {
        int d = i % 4;
        int x = i / 4 % this.width;
        int y = i / 4 / this.width;
        // Start only from a boundary step: cell (x, y) is sign and the cell on the right of
        // direction d is not.
        if (done[i] || !this.IsSign(x, y) || this.IsSign(x + dx[(d + 3) % 4], y + dy[(d + 3) % 4]))
        {
          continue;
        }
        x -= LeftX(d);
        y -= LeftY(d);
        int turn;
        // Walks to the last step of the current run, so tracing starts just after a turn with
        // lastTurn known; started mid-run, that run's edge would come out short.
        while ((turn = this.Turn(x, y, d)) == 0)
        {
          x += dx[d];
          y += dy[d];
        }
        x += dx[d];
        y += dy[d];
        // The +4 keeps the result non-negative when turn is -1, since % keeps the sign of its left
        // operand.
        d = (d + turn + 4) % 4;
        int lastTurn = turn;
        int length = 0;
        int step = (x + LeftX(d) + (y + LeftY(d)) * this.width) * 4 + d;
        while (!done[step])
        {
          done[step] = true;
          length++;
          turn = this.Turn(x, y, d);
          if (turn != 0)
          {
            Vector2 position = new Vector2(x + LeftX(d + 3), y + LeftY(d + 3));
            if (turn > 0)
            {
              position += new Vector2(dx[d], dy[d]);
            }
            // An inner corner takes the ring cell at its end of the run, so each one shortens the
            // edge by a cell: a run of 2 between two inner corners leaves 0 and no edge.
            length -= (lastTurn < 0 ? 1 : 0) + (turn < 0 ? 1 : 0);
            if (length > 0)
            {
              group.MakeEdge(position, length, dirs[d]);
            }
            if (turn > 0)
            {
              group.MakeCorner(position, dirs[d]);
            }
            else
            {
              group.MakeInnerCorner(position, dirs[d]);
            }
            lastTurn = turn;
            length = 0;
          }
          x += dx[d];
          y += dy[d];
          d = (d + turn + 4) % 4;
          step = (x + LeftX(d) + (y + LeftY(d)) * this.width) * 4 + d;
        }
      }
    }

    /// <summary>
    /// Scans from row 0 in order, so every earlier cell of this value is already used; returns null
    /// once all are.
    /// </summary>
    public Cell GetStartCell(int value)
    {
      for (int i = 0; i < this.cells.Length; i++)
      {
        if (this.cells[i] == value && !this.used[i])
        {
          return new Cell { index = i };
        }
      }
      return null;
    }

    // The largest run of free cells of the start cell's value going right, then as many whole rows of it above;
    // marks that rectangle used.
    public void FindArea(Cell start, out int areaWidth, out int areaHeight)
    {
      int x = start.index % this.width;
      int y = start.index / this.width;
      int value = this.cells[start.index];
      areaWidth = 1;
      while (this.IsFree(x + areaWidth, y, value))
      {
        areaWidth++;
      }
      areaHeight = 0;
      bool rowFree = true;
      while (rowFree)
      {
        for (int i = 0; i < areaWidth; i++)
        {
          rowFree &= this.IsFree(x + i, y + areaHeight, value);
        }
        if (rowFree)
        {
          for (int j = 0; j < areaWidth; j++)
          {
            this.used[x + j + (y + areaHeight) * this.width] = true;
          }
          areaHeight++;
        }
      }
    }

    // Frees the cells FindArea took, so the shape can be built again.
    public void ClearUnused()
    {
      Array.Clear(this.used, 0, this.used.Length);
    }
  }
}
