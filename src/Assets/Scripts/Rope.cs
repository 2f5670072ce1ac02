/*
 * Builds a mesh along a list of local-space points, either a round tube or a flat strip, and
 * writes it to the MeshFilter's shared mesh. The editing helpers convert between world and local
 * space and insert or remove points, and UpdateMesh then rebuilds from the list. For tubes,
 * BuildRope first runs CalculateDirections, which fills the public directionsF and directionsU
 * lists that BuildRope reads to turn one ring of vertices at each point. FindPoints works the
 * other way and averages each ring of a tube mesh back into a point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlriVex
{
[RequireComponent( typeof(MeshFilter) )]
[RequireComponent( typeof(MeshRenderer) )]
public class Rope : MonoBehaviour
{
	public enum RopeType { cylinder, stripe }
	public RopeType type = RopeType.cylinder;

	public List<Vector3> points;
	public bool       focusOnPoint;

	MeshFilter        mf_cached;

	public int        segments;
	public const int  MIN_SEGMENTS       = 3;
	public const int  MAX_SEGMENTS       = 20;

	public float       radius         = 1f;
	public const float MIN_RADIUS     = 0.1f;
	public const float MAX_RADIUS     = 50f;

	public float       radialOffset;
	public const float MIN_RADIAL_OFFSET = 0f;
	public const float MAX_RADIAL_OFFSET = 360f;

	public string guid;
	public List<Vector3> directionsF, directionsU;

	/// <summary>
	/// Expects BuildRope's layout of sides + 1 vertices per ring, seam copy included: with sides 8,
	/// vertices 0–8 average into point 0 and 9–17 into point 1. Below MIN_SEGMENTS the points are
	/// left as they are.
	/// </summary>
	public void FindPoints( int sides )
	{
		if (sides < MIN_SEGMENTS) return;

		points = new List<Vector3>();

		MeshFilter mf = GetComponent<MeshFilter>();
		Mesh mesh = mf.sharedMesh;

		sides++;
		for (int i = 0; i < mesh.vertices.Length; i+=sides)
		{
			Vector3 avgPos = Vector3.zero;
			for (int j = 0; j < sides; j++)
			{
				avgPos += mesh.vertices[i+j];
			}
			avgPos /= sides;

			points.Add( avgPos );
		}
	}

	public Mesh Mesh
	{
		get
		{
			if (MeshFilter)
				return MeshFilter.sharedMesh;

			return null;
		}
		set
		{
			if (MeshFilter)
				MeshFilter.sharedMesh = value;
		}
	}

	public MeshFilter MeshFilter
	{
		get
		{
			if (mf_cached)
				return mf_cached;

			mf_cached = GetComponent<MeshFilter>();
			return mf_cached;
		}
	}

	public void UpdateMesh()
	{
		if (MeshFilter != null)
		{
			if (type == RopeType.cylinder)
				MeshFilter.sharedMesh = BuildRope( this, segments, radius, radialOffset );
			else if (type == RopeType.stripe)
				MeshFilter.sharedMesh = BuildStrip( points );

			// Neither builder computes normals or bounds, so they are filled in here after
			// assignment.
			MeshFilter.sharedMesh.RecalculateNormals();
			MeshFilter.sharedMesh.RecalculateBounds();
		}
	}

	public int    PointCount { get { return points != null ? points.Count : 0; } }

	public Vector3 GetPoint( int index )
	{
		return transform.TransformPoint( points[index] );
	}
	public void    SetPoint( int index, Vector3 pos )
	{
		points[index] = transform.InverseTransformPoint( pos );
	}

	/// <summary>
	/// Inserts the midpoint of points[index] and a neighbour at position index + dir. The neighbour
	/// is the next point when dir is 1 and the previous point otherwise. For example, index 2 with
	/// dir 1 puts the midpoint of points 2 and 3 at position 3.
	/// </summary>
	public void    AddPoint( int index, int dir )
	{
		Vector3 p1 = points[index];
		Vector3 p2 = points[index + ( dir == 1 ? 1 : -1 )];
		Vector3 p3 = p2 + ( p1 - p2 ) * 0.5f;
		points.Insert( index + dir, p3 );
	}

	public void    RemovePoint( int index )
	{
		// Removes only while three or more points exist, so at least two always remain for the
		// builders.
		if (points.Count - 1 > 1)
			points.RemoveAt( index );
	}

	public string  GetPointInfo( int index )
	{
		return "" + index + points[index];
	}

	public string  GetInfo()
	{
		return "Points: " + PointCount;
	}

	static public Vector3[] PointsOnCircle( int segNum, float radius, float radialOffset )
	{
		float angle = radialOffset;
		Vector3[] points = new Vector3[segNum];

		for (int i = 0; i < segNum; i++)
		{
			// The angle grows before it is used, so with 4 segments and offset 0 the points sit at
			// 90, 180, 270 and 360 degrees in the XZ plane.
			angle += (360f / segNum);
			points[i] = new Vector3(radius*Mathf.Sin( angle*Mathf.Deg2Rad ), 0, radius*Mathf.Cos( angle*Mathf.Deg2Rad ));
		}
		return points;
	}

	static float GetCircumference( Vector3[] points )
	{
		float ret = 0;
		for (int i = 0; i < points.Length; i++)
		{
			ret += Vector3.Distance( points[i], points[i == points.Length-1? 0 : i+1] );
		}
		return ret;
	}

	/// <summary>
	/// Needs at least two points. Forward is the segment direction at the ends and the mean of the
	/// incoming and outgoing directions inside. Up is the bend normal, the cross of the vectors to
	/// both neighbours, and the two ends copy their neighbour's normal.
	/// </summary>
	void CalculateDirections()
	{
		directionsF = new List<Vector3>(points.Count);
		directionsU = new List<Vector3>(points.Count);
		List<Vector3> directionsU2 = new List<Vector3>(points.Count);

		for (int i = 0; i < points.Count; i++)
		{
			Vector3 df;
			if (i == points.Count-1)
				df = ( points[i] - points[i-1] ).normalized;
			else if (i == 0)
				df = ( points[i+1] - points[i] ).normalized;

			else
				df = ( ( points[i] - points[i - 1] ).normalized + ( points[i + 1] - points[i] ).normalized ).normalized;
			
			directionsF.Add( df );
		}

		for (int i = 0; i < points.Count; i++)
		{
			Vector3 du = Vector3.zero;
			if (i > 0 && i < points.Count - 1)
				du = Vector3.Cross( ( points[i - 1] - points[i] ).normalized, ( points[i + 1] - points[i] ).normalized ).normalized;
			
			// From the third point on, a normal that points opposite the previous one is flipped,
			// so the rings keep one orientation where the bend changes side.
			if (i > 1 && i < points.Count-1 && Vector3.Dot( du, directionsU2[i-1] ) < 0)
				du *= -1;

			directionsU2.Add( du );
		}

		directionsU2[0] = directionsU2[1];
		directionsU2[directionsU2.Count-1] = directionsU2[directionsU2.Count-2];

		for (int i = 0; i < points.Count; i++)
		{
			directionsU.Add( directionsU2[i] );
		}
	}

	public static Mesh BuildRope( Rope rope, int segNum, float radius, float radialOffset )
	{
		// The radius is scaled down, so radius 1 gives a tube 0.05 units in radius.
		radius *= 0.05f;
		List<Vector3> points = rope.points;
		rope.CalculateDirections();
		List<Vector3> directions = rope.directionsF;
		List<Vector3> directions2 = rope.directionsU;

		Vector3[] verts = new Vector3[points.Count * segNum + points.Count];
		int[] tris = new int[( points.Count - 1 ) * segNum * 6];
		Vector2[] uvs = new Vector2[points.Count * segNum + points.Count];

		int index = 0;
		Vector3[] circ = PointsOnCircle( segNum, radius, radialOffset );
		float circumference = GetCircumference( circ );

		int _segNum = segNum + 1;
		float distanceFromStart = 0;

		for (int i = 0; i < points.Count; i++)
		{
			// The ring lies in the XZ plane, so using the path direction as the rotation's up axis
			// turns the ring square to the path.
			Matrix4x4 rot = Matrix4x4.TRS( Vector3.zero, Quaternion.LookRotation( directions2[i], directions[i] ), Vector3.one );
			
			for (int j = 0; j < circ.Length; j++)
			{
				verts[index   ] = points[i] + rot.MultiplyPoint( circ[j] );
				uvs  [index++] = new Vector2 ((float)j / segNum, distanceFromStart / circumference);
			}

			// A seam vertex repeats circ[0] with u = 1, so the last face maps from
			// (segNum-1)/segNum to 1 instead of back to 0.
			verts[index   ] = points[i] + rot.MultiplyPoint( circ[0] );
			uvs  [index++] = new Vector2 (1, distanceFromStart / circumference);

			// V advances by path length over ring circumference, so the texture repeats once per
			// circumference of rope length.
			distanceFromStart += Vector3.Distance( points[i], i == points.Count - 1 ? points[i-1] : points[i+1] );
		}
		
		// 4 + offset + rem equals offset + segNum + 1, the same column on the next ring, and 5 +
		// offset + rem is the next column there. With segNum 8, the first quad is 0,1,9 and
		// 1,10,9.
		int rem = segNum - 3; //remainder
		index = 0;
		for (int i = 0; i < points.Count - 1; i++)
		{
			for (int j = 0; j < segNum; j++)
			{
				int offset = i * _segNum + j;
				tris[index++] = 0 + offset;
				tris[index++] = 1 + offset;
				tris[index++] = 4 + offset + rem;

				tris[index++] = 1 + offset;
				tris[index++] = 5 + offset + rem;
				tris[index++] = 4 + offset + rem;
			}
		}

		Mesh mesh = new Mesh();
		mesh.vertices = verts;
		mesh.triangles = tris;
		mesh.uv = uvs;

		return mesh;
	}

	public static Mesh BuildStrip( List<Vector3> points )
	{
		Vector3[] verts = new Vector3[points.Count * 2];
		int[] tris = new int[( points.Count - 1 ) * 6];
		Vector2[] uvs = new Vector2[points.Count * 2];
		int index = 0;

		for (int i = 0; i < points.Count; i++)
		{
			Vector3 dir;
			if (i == points.Count - 1)
				dir = ( points[i] - points[i - 1] ).normalized;
			else if (i == 0)
				dir = ( points[i + 1] - points[i] ).normalized;
			else
				dir = ( ( points[i] - points[i - 1] ).normalized + ( points[i + 1] - points[i] ).normalized ).normalized;

			// For a path in the XY plane, this turns the direction a quarter turn, so each pair of
			// vertices spans a strip one unit wide. The UVs are the vertices' XY positions.
			var tangent = new Vector3(dir.y, -dir.x, dir.z);

			verts[index] = points[i] + tangent * 0.5f;
			uvs[index] = new Vector2( verts[index].x, verts[index].y );

			verts[index + 1] = points[i] - tangent * 0.5f;
			uvs[index + 1] = new Vector2( verts[index + 1].x, verts[index + 1].y );
			index += 2;
		}

		index = 0;
		for (int i = 0; i < points.Count - 1; i++)
		{
			int offset = i * 2;
			tris[index++] = 0 + offset;
			tris[index++] = 1 + offset;
			tris[index++] = 3 + offset;

			tris[index++] = 0 + offset;
			tris[index++] = 3 + offset;
			tris[index++] = 2 + offset;
		}

		Mesh mesh = new Mesh();
		mesh.vertices = verts;
		mesh.triangles = tris;
		mesh.uv = uvs;

		return mesh;
	}

	public void Clear()
	{
		points = new List<Vector3>(){
			new Vector3(0,0,0),
			new Vector3(1,0,0),
			new Vector3(2,0,0)
		};
	}
}
}
