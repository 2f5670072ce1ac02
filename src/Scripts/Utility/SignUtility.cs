/*
 * Builds a jittered four-corner quad mesh for signs, and reduces a texture's blue-channel shape to
 * the turning points of its outline. GenerateMesh stores the size in w and h, and MakeOutline
 * keeps the blue pixels that have an unset neighbour. RemoveEdges then walks that outline with
 * FollowPath from the first set pixel and marks the corners. The passes share static fields:
 * pixels is what the neighbour tests read, pixelsToSet is the output buffer and direction is the
 * walk heading, so each pass sets them before use.
 */
using System;
using UnityEngine;

namespace AlriVex
{
	public static class SignUtility 
	{
		public static Mesh CreateSignMesh(float width, float height, float random)
		{
			return CreateSignMesh(width, height, random, false, false, 1f, 1f);
		}
		
		/// <summary>
		/// uScale and vScale shrink the quad and crop its UVs by the same factor, which keeps texel
		/// density: uScale 0.5 halves the width and maps U 0.25 to 0.75.
		/// </summary>
		public static Mesh CreateSignMesh(float width, float height, float random, bool flipX, bool flipY, float uScale, float vScale)
		{
			width *= uScale;
			height *= vScale; 
				
			Mesh mesh = new Mesh();
			
			// Corners go bottom-left, top-left, top-right, bottom-right, with each coordinate
			// moved by up to random either way; random 0 gives an exact rectangle.
			Vector3[] vertices = new Vector3[] 
			{
				new Vector3(-(width * 0.5f) + UnityEngine.Random.Range(-random, random), -(height * 0.5f) + UnityEngine.Random.Range(-random, random), 0f),
			 	new Vector3(-(width * 0.5f) + UnityEngine.Random.Range(-random, random), height * 0.5f + UnityEngine.Random.Range(-random, random), 0f),
			  	new Vector3(width * 0.5f + UnityEngine.Random.Range(-random, random), height * 0.5f+ UnityEngine.Random.Range(-random, random), 0f),
			  	new Vector3(width * 0.5f+ UnityEngine.Random.Range(-random, random), -(height * 0.5f)+ UnityEngine.Random.Range(-random, random), 0f)
			};
			// Both triangles wind clockwise seen from negative z, which Unity treats as the front
			// face.
			int[] triangles = new int[] 
			{
				0, 1, 2,
			   	0, 2, 3
	  		};

			float u = (1f - uScale) * 0.5f;
			float v = (1f - vScale) * 0.5f;

			// Unless flipX is set, the left corners take U of 1 - u, so the plain texture runs
			// right to left across the quad; flipY swaps V the same way.
			Vector2[] uvs = new Vector2[]
			{
				new Vector2(flipX ? u : 1f - u, flipY ? 1f - v : v),
				new Vector2(flipX ? u : 1f - u, flipY ? v : 1f - v),
				new Vector2(flipX ? 1f - u : u, flipY ? v : 1f - v),
				new Vector2(flipX ? 1f - u : u, flipY ? 1f - v : v),
			};


			mesh.vertices = vertices;
			mesh.triangles = triangles;
			mesh.uv = uvs;
			mesh.RecalculateNormals();
			return mesh;
		}

		public static Texture2D GenerateMesh(Texture2D texture)
		{
			w = texture.width;
			h = texture.height;
			// Each pass allocates a fresh pixelsToSet, so RemoveEdges reads MakeOutline's result
			// while writing into a new buffer.
			Color[] pixels = MakeOutline(texture.GetPixels());

			pixels = RemoveEdges(pixels);

			Texture2D returnTex = new Texture2D(texture.width, texture.height);
			returnTex.SetPixels(pixels);
			returnTex.Apply();
			return returnTex;
		}
		
		static Color[] RemoveEdges(Color[] pixels)
		{
			ClearPixelBuffer(pixels.Length);
			SignUtility.pixels = pixels;

			int start = GetStart();
			// With no set pixel, the blank all-black buffer comes back unchanged.
			if(start == -1)
			{
				Debug.LogWarning("Couldn't find starting pixel for removing edges");
				return pixelsToSet;
			}

			
			FollowPath(start, start, 0);
			return pixelsToSet;
		}

		/// <summary>
		/// Texture width and height from GenerateMesh; w is the row stride the neighbour tests step
		/// by.
		/// </summary>
		private static int w , h;
		static void FollowPath(int startIndex, int index, int iteration)
		{
			// On the first step the heading is the last true test in N, S, E, W order, so a set
			// west neighbour wins over all others.
			if(iteration == 0)
			{
				if(N(index)) direction = Vector2.up;
				if(S(index)) direction = Vector2.down;
				if(E(index)) direction = Vector2.right;
				if(W(index)) direction = Vector2.left;
			}

			int nextIndex = -1;

			// Going straight clears the pixel's blue; a turn sets it to 1 (north before south,
			// east before west), so only corners stay marked in the output.
			if(direction.x == 1f)
			{
				if(E(index))
				{
					pixelsToSet[index].b = 0f;
					nextIndex = E_I(index);
				}
				else if(N(index))
				{
					pixelsToSet[index].b = 1f;
					direction = Vector2.up;
					nextIndex = N_I(index);
				}
				else if(S(index))
				{
					pixelsToSet[index].b = 1f;
					direction = Vector2.down;
					nextIndex = S_I(index);
				}
			}
			else if(direction.x == -1f)
			{
				if(W(index))
				{
					pixelsToSet[index].b = 0f;
					nextIndex = W_I(index);
				}
				else if(N(index))
				{
					pixelsToSet[index].b = 1f;
					direction = Vector2.up;
					nextIndex = N_I(index);
				}
				else if(S(index))
				{
					pixelsToSet[index].b = 1f;
					direction = Vector2.down;
					nextIndex = S_I(index);
				}
			}
			else if(direction.y == 1f)
			{
				if(N(index))
				{
					pixelsToSet[index].b = 0f;
					nextIndex = N_I(index);
				}
				else if(E(index))
				{
					pixelsToSet[index].b = 1f;
					direction = Vector2.right;
					nextIndex = E_I(index);
				}
				else if(W(index))
				{
					pixelsToSet[index].b = 1f;
					direction = Vector2.left;
					nextIndex = W_I(index);
				}
			}
			else if(direction.y == -1f)
			{
				if(S(index))
				{
					pixelsToSet[index].b = 0f;
					nextIndex = S_I(index);
				}
				else if(E(index))
				{
					pixelsToSet[index].b = 1f;
					direction = Vector2.right;
					nextIndex = E_I(index);
				}
				else if(W(index))
				{
					pixelsToSet[index].b = 1f;
					direction = Vector2.left;
					nextIndex = W_I(index);
				}
			}
			// nextIndex stays -1 when no neighbour continues the line or the step leaves the
			// buffer; 5000 caps the recursion depth.
			if(nextIndex == -1 || iteration > 5000)
			{	
				Debug.LogWarning("Stopped early! " + nextIndex + " " + iteration);
				return;
			}
			// Reaching the start pixel again closes the loop.
			if(startIndex == nextIndex)
			{
				Debug.Log("Finished" + iteration);
				return;
			}
			FollowPath(startIndex, nextIndex, iteration + 1);
		}

		/// <summary>
		/// A neighbour counts as set if its blue is exactly 1 or its index lands at or below 0 or
		/// at or past the end: with w 64, N of index 10 checks 74.
		/// </summary>
		static bool N(int index)
		{
			int targetIndex = index + w;
			if(targetIndex >= pixels.Length || pixels[targetIndex].b == 1f)
			return true;
			return false;
		}
		static bool S(int index)
		{
			int targetIndex = index - w;
			if(targetIndex <= 0 || pixels[targetIndex].b == 1f)
			return true;
			return false;
		}

		static bool E(int index)
		{
			int targetIndex = index + 1;
			
			if(targetIndex >= pixels.Length || pixels[targetIndex].b == 1f)
			return true;
			return false;
		}

		static bool W(int index)
		{
			int targetIndex = index - 1;
			if(targetIndex <= 0 || pixels[targetIndex].b == 1f)
			return true;
			return false;
		}

		static bool NE(int index)
		{
			int targetIndex = index + w + 1;
		
			if(targetIndex >= pixels.Length || pixels[targetIndex].b == 1f)
			return true;
			return false;
		}
		static bool NW(int index)
		{
			int targetIndex = index + w - 1;
			if(targetIndex >= pixels.Length || targetIndex <= 0 || pixels[targetIndex].b == 1f)
			return true;
			return false;
		}
		static bool SE(int index)
		{
			int targetIndex = index - w + 1;
			if(targetIndex <= 0 || targetIndex >= pixels.Length || pixels[targetIndex].b == 1f)
			return true;
			return false;
		}
		static bool SW(int index){
			int targetIndex = index - w - 1;
			if(targetIndex <= 0 || pixels[targetIndex].b == 1f)
			return true;
			return false;
		}



		//index
		static int N_I(int index)
		{
			// Unlike N, an out-of-range target returns -1 rather than counting as set, and
			// FollowPath treats -1 as a stop.
			int targetIndex = index + w;
			if(targetIndex >= pixels.Length)
			return -1;
			else return targetIndex;
		}
		static int S_I(int index)
		{
			int targetIndex = index - w;
			if(targetIndex <= 0 )
			return -1;
			else return targetIndex;
		}

		static int E_I(int index)
		{
			int targetIndex = index + 1;
			
			if(targetIndex >= pixels.Length)
			return -1;
			else return targetIndex;
		}

		static int W_I(int index)
		{
			int targetIndex = index - 1;
			if(targetIndex <= 0)
			return -1;
			else return targetIndex;
		}

		static int NE_I(int index)
		{
			int targetIndex = index + w + 1;
		
			if(targetIndex >= pixels.Length)
			return -1;
			else return targetIndex;
		}
		static int NW_I(int index)
		{
			int targetIndex = index + w - 1;
			if(targetIndex >= pixels.Length || targetIndex <= 0)
			return -1;

			else return targetIndex;
		}
		static int SE_I(int index)
		{
			int targetIndex = index - w + 1;
			if(targetIndex <= 0 || targetIndex >= pixels.Length)
			return -1;
			else return targetIndex;
		}
		static int SW_I(int index)
		{
			int targetIndex = index - w - 1;
			if(targetIndex <= 0)
			return -1;
			else return targetIndex;
		}


		/// <summary>
		/// Returns the first pixel in index order whose blue is exactly 1, which in GetPixels order
		/// is the lowest row, leftmost.
		/// </summary>
		static int GetStart()
		{
			for(int i = 0; i < pixels.Length; i++)
			{
				if(pixels[i].b == 1f )
				{
					return i;
				}
			}
			return -1;
		}
		static Color[] pixelsToSet;
		/// <summary>
		/// A pixel belongs to the outline when its blue is exactly 1 and at least one of its eight
		/// neighbours is not; output pixels start black and get blue 1.
		/// </summary>
		static Color[] MakeOutline(Color[] pixels)
		{
			ClearPixelBuffer(pixels.Length);
			SignUtility.pixels = pixels;
			for(int i = 0; i < pixels.Length; i++)
			{
				if(pixels[i].b == 1f && !AmSurrounded(i))
				{
					pixelsToSet[i].b = 1f;
				}
			}
			return pixelsToSet;
		}
		
		
		static bool AmSurrounded(int index)
		{
			if(N(index) && S(index) && E(index) && W(index) && NE(index) && NW(index) && SE(index) && SW(index))
			{
				return true;
			}
			return false;
		}

		static void ClearPixelBuffer(int length)
		{
			// Black has alpha 1, so unmarked output pixels come out opaque black.
			pixelsToSet = new Color[length];
			for(int i = 0; i < pixelsToSet.Length; i++)
			pixelsToSet[i] = Color.black;
		}

		static Color[] pixels;
		static Vector2 direction;
	}
}
