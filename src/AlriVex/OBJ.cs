/*
 * Converts Unity meshes to Wavefront OBJ text and rewrites texture coordinates in OBJ files.
 * MeshToString emits v, vn and vt lines and then faces from submesh 0, and MeshToFile saves that
 * text. ReadUVCoords and WriteUVCoords resolve their paths against the project folder and work
 * only on vt lines, so coordinates read from one file can be changed and written back to a file
 * with the same vt count.
 */
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace AlriVex
{
	public static class OBJ
	{
		public static string MeshToString(Mesh m, string name)
		{
			return MeshToString(m, name, Vector3.one, false);
		}

		public static string MeshToString(Mesh m, string name, Vector3 mirror, bool flipNormals)
		{
			// A scale-only matrix mirrors an axis when that component of mirror is negative;
			// normals pass through the same matrix.
			var mirrorMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, mirror);
			StringBuilder sb = new StringBuilder();
			sb.Append("g ").Append(name).Append("\n");
            
			foreach (Vector3 v in m.vertices)
			{
				Vector3 vv = mirrorMatrix.MultiplyPoint(v);
				sb.Append(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}\n", vv.x, vv.y, vv.z));
			}
			sb.Append("\n");
			foreach (Vector3 v in m.normals)
			{
				Vector3 vn = mirrorMatrix.MultiplyPoint(v);
				sb.Append(string.Format(CultureInfo.InvariantCulture, "vn {0} {1} {2}\n", vn.x, vn.y, vn.z));
			}
			sb.Append("\n");
			foreach (Vector3 v in m.uv)
			{
				sb.Append(string.Format(CultureInfo.InvariantCulture, "vt {0} {1}\n", v.x, v.y));
			}
			int[] tris = m.GetTriangles(0);
			for (int i = 0; i < tris.Length; i += 3)
			{
				// OBJ indices are 1-based, so each index is shifted by one and used for the
				// vertex, uv and normal alike; flipNormals swaps the second and third corners to
				// reverse the winding.
				sb.Append(string.Format("f {0}/{0}/{0} {1}/{1}/{1} {2}/{2}/{2}\n", tris[i] + 1, tris[i + (flipNormals ? 2 : 1)] + 1, tris[i + (flipNormals ? 1 : 2)] + 1));
			}
			return sb.ToString();
		}

		public static void MeshToFile(Mesh m, string path, string name)
		{
			// path is joined directly to name, so it must end with its own separator.
			using (StreamWriter sw = new StreamWriter(path + name + ".obj"))
			{
				sw.Write(MeshToString(m, name));
			}
		}

		public static Vector2[] ReadUVCoords(string sourcePath)
		{
			// Drops the last path segment, so /proj/Assets becomes /proj/ and sourcePath is read
			// relative to the project root.
			string dataPath = Application.dataPath;
			int index = dataPath.LastIndexOf('/') + 1;
			dataPath = dataPath.Remove(index, dataPath.Length - index);

			sourcePath = dataPath + sourcePath;

			if (!File.Exists(sourcePath))
			{
				Debug.LogWarning("File: " + sourcePath + " Does not exist");
				return null;
			}

			string content = string.Empty;
			using (StreamReader sr = new StreamReader(sourcePath))
			{
				content = sr.ReadToEnd();
				sr.Close();
			}

			// Blank lines are dropped, and each vt line is split on single spaces with fields 1
			// and 2 parsed in invariant culture.
			string[] lines = content.Split(new char[1] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
			System.Collections.Generic.List<Vector2> uvCoords = new System.Collections.Generic.List<Vector2>();
			Vector2 uv = Vector2.zero;

			for (int i = 0; i < lines.Length; i++)
			{
				if (lines[i].StartsWith("vt"))
				{
					string[] chopped = lines[i].Split(' ');
					uv = new Vector2(float.Parse(chopped[1], CultureInfo.InvariantCulture.NumberFormat), float.Parse(chopped[2], CultureInfo.InvariantCulture.NumberFormat));
					uvCoords.Add(uv);
				}
			}

			return uvCoords.ToArray();
		}

		public static void WriteUVCoords(string sourcePath, string desPath, Vector2[] uvCoords)
		{
			string dataPath = Application.dataPath;
			int index = dataPath.LastIndexOf('/') + 1;
			dataPath = dataPath.Remove(index, dataPath.Length - index);

			sourcePath = dataPath + sourcePath;
			desPath = dataPath + desPath;
			if (!File.Exists(sourcePath))
			{
				Debug.LogWarning("File: " + sourcePath + " Does not exist");
				return;
			}

			string content = string.Empty;
			using (StreamReader sr = new StreamReader(sourcePath))
			{
				content = sr.ReadToEnd();
				sr.Close();
			}
			string[] lines = content.Split(new char[1] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);

			int totalLines = 0;
			int firstLine = -1;
			for (int i = 0; i < lines.Length; i++)
			{
				if (lines[i].StartsWith("vt"))
				{
					totalLines++;
					if (firstLine == -1)
					{
						firstLine = i;
					}
				}
			}
			// Writes nothing unless the file has exactly as many vt lines as uvCoords has entries.
			if (totalLines != uvCoords.Length)
			{
				Debug.Log(totalLines + "  " + uvCoords.Length);
				Debug.LogWarning("UV count doesn't match: " + sourcePath);
				return;
			}
			// Overwrites consecutive lines starting at the first vt line, so the vt lines must be
			// contiguous.
			for (int i = 0, j = firstLine; i < totalLines; i++, j++)
			{
				lines[j] = string.Format(CultureInfo.InvariantCulture, "vt {0:0.000000} {1:0.000000}", uvCoords[i].x, uvCoords[i].y);
			}
			// Rebuilds the file with a newline after every line; blank lines removed by the split
			// are not restored.
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < lines.Length; i++)
			{
				sb.Append(lines[i]);
				sb.Append("\n");
			}

			using (StreamWriter sw = new StreamWriter(desPath))
			{
				sw.Write(sb.ToString());
				sw.Close();
			}
		}
	}
}
