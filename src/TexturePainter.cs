/*
 * Holds two unrelated helpers that do not call each other here. StringSplitter splits strings on a
 * char, a string or a set of chars into one reusable array, so repeated splits do not allocate a
 * new result array; each call returns how many leading entries are valid. TexturePainter copies a
 * reference texture into a writable texture on its renderer's material in Start. PaintSpot then
 * multiplies a brush image into that copy at the texture coordinate of a raycast hit, so Start
 * must have run first.
 */
using System;
using UnityEngine;

namespace AlriVex
{
	internal class StringSplitter
	{
		/// <summary>
		/// The size fixes the capacity for the Split overloads; only the SafeSplit overloads grow
		/// it.
		/// </summary>
		public StringSplitter(int bufferSize)
		{
			this.buffer = new string[bufferSize];
		}

		/// <summary>
		/// Exposes the same array as the public field. Only the first entries up to the count
		/// returned by the last split are current; later slots keep pieces from earlier calls.
		/// </summary>
		public string[] Results
		{
			get
			{
				return this.buffer;
			}
		}

		/// <summary>
		/// Cuts at every separator and keeps empty pieces, so "a,,b" gives "a", "", "b" and returns
		/// 3, and an empty string gives one "" piece. The buffer must already hold every piece,
		/// otherwise the array write throws.
		/// </summary>
		public int Split(string value, char separator)
		{
			int count = 0;
			int start = 0;
			for (int i = 0; i < value.Length; i++)
			{
				if (value[i] == separator)
				{
					this.buffer[count] = value.Substring(start, i - start);
					count++;
					start = i + 1;
				}
			}
			// The text after the last separator is always stored, even when it is empty, so "a,"
			// gives two pieces.
			this.buffer[count] = value.Substring(start, value.Length - start);
			count++;
			return count;
		}

		/// <summary>
		/// Same result as Split, but it doubles the array whenever the next write would overflow.
		/// That can replace the array, so callers should read Results afterwards rather than a
		/// reference kept from before.
		/// </summary>
		public int SafeSplit(string value, char separator)
		{
			int count = 0;
			int start = 0;
			for (int i = 0; i < value.Length; i++)
			{
				if (value[i] == separator)
				{
					if (this.buffer.Length == count)
					{
						Array.Resize<string>(ref this.buffer, this.buffer.Length * 2);
					}
					this.buffer[count] = value.Substring(start, i - start);
					count++;
					start = i + 1;
				}
			}
			if (this.buffer.Length == count)
			{
				Array.Resize<string>(ref this.buffer, this.buffer.Length * 2);
			}
			this.buffer[count] = value.Substring(start, value.Length - start);
			return count + 1;
		}

		/// <summary>
		/// Matches the whole separator at each position. For "a--b--" with "--" it stores "a" and
		/// "b", then a trailing "" piece, and returns 3.
		/// </summary>
		public int Split(string value, string separator)
		{
			int count = 0;
			int start = 0;
			int last = value.Length - separator.Length;
			for (int i = 0; i <= last; i++)
			{
				bool matched = true;
				for (int j = 0; j < separator.Length && j + i < value.Length; j++)
				{
					if (value[i + j] != separator[j])
					{
						matched = false;
						break;
					}
				}
				if (matched)
				{
					this.buffer[count] = value.Substring(start, i - start);
					count++;
					start = i + separator.Length;
					// Moves the index past the matched separator, so matches never overlap: "---"
					// split on "--" gives "" and "-".
					i += separator.Length - 1;
				}
			}
			this.buffer[count] = value.Substring(start, value.Length - start);
			return count + 1;
		}

		/// <summary>
		/// The growing version of the string-separator split, with the same matching and skip-ahead
		/// rules.
		/// </summary>
		public int SafeSplit(string value, string separator)
		{
			int count = 0;
			int start = 0;
			int last = value.Length - separator.Length;
			for (int i = 0; i <= last; i++)
			{
				bool matched = true;
				for (int j = 0; j < separator.Length && j + i < value.Length; j++)
				{
					if (value[i + j] != separator[j])
					{
						matched = false;
						break;
					}
				}
				if (matched)
				{
					if (this.buffer.Length == count)
					{
						Array.Resize<string>(ref this.buffer, this.buffer.Length * 2);
					}
					this.buffer[count] = value.Substring(start, i - start);
					count++;
					start = i + separator.Length;
					i += separator.Length - 1;
				}
			}
			if (this.buffer.Length == count)
			{
				Array.Resize<string>(ref this.buffer, this.buffer.Length * 2);
			}
			this.buffer[count] = value.Substring(start, value.Length - start);
			return count + 1;
		}

		/// <summary>
		/// A character matching any entry in the array ends a piece, so "a;b,c" with ';' and ','
		/// gives three pieces.
		/// </summary>
		public int Split(string value, char[] separators)
		{
			int count = 0;
			int start = 0;
			for (int i = 0; i < value.Length; i++)
			{
				bool matched = false;
				for (int j = 0; j < separators.Length; j++)
				{
					if (value[i] == separators[j])
					{
						matched = true;
						break;
					}
				}
				if (matched)
				{
					this.buffer[count] = value.Substring(start, i - start);
					count++;
					start = i + 1;
				}
			}
			this.buffer[count] = value.Substring(start, value.Length - start);
			count++;
			return count;
		}

		public int SafeSplit(string value, char[] separators)
		{
			int count = 0;
			int start = 0;
			for (int i = 0; i < value.Length; i++)
			{
				bool matched = false;
				for (int j = 0; j < separators.Length; j++)
				{
					if (value[i] == separators[j])
					{
						matched = true;
						break;
					}
				}
				if (matched)
				{
					if (this.buffer.Length == count)
					{
						Array.Resize<string>(ref this.buffer, this.buffer.Length * 2);
					}
					this.buffer[count] = value.Substring(start, i - start);
					count++;
					start = i + 1;
				}
			}
			if (this.buffer.Length == count)
			{
				Array.Resize<string>(ref this.buffer, this.buffer.Length * 2);
			}
			this.buffer[count] = value.Substring(start, value.Length - start);
			count++;
			return count;
		}

		/// <summary>
		/// With RemoveEmptyEntries, zero-length pieces are dropped, so "a,,b" gives "a", "b" and
		/// returns 2, and an empty string returns 0. Any other option value behaves like
		/// RemoveEmptyEntries, because only None keeps empty pieces.
		/// </summary>
		public int Split(string value, char separator, StringSplitOptions options)
		{
			int count = 0;
			int start = 0;
			for (int i = 0; i < value.Length; i++)
			{
				if (value[i] == separator)
				{
					if (options == StringSplitOptions.None || i - start > 0)
					{
						this.buffer[count] = value.Substring(start, i - start);
						count++;
					}
					// Start moves past the separator even when an empty piece is skipped, so runs
					// of separators collapse.
					start = i + 1;
				}
			}
			if (options == StringSplitOptions.None || value.Length - start > 0)
			{
				this.buffer[count] = value.Substring(start, value.Length - start);
				count++;
			}
			return count;
		}

		public int SafeSplit(string value, char separator, StringSplitOptions options)
		{
			int count = 0;
			int start = 0;
			for (int i = 0; i < value.Length; i++)
			{
				if (value[i] == separator)
				{
					if (options == StringSplitOptions.None || i - start > 0)
					{
						if (this.buffer.Length == count)
						{
							Array.Resize<string>(ref this.buffer, this.buffer.Length * 2);
						}
						this.buffer[count] = value.Substring(start, i - start);
						count++;
					}
					start = i + 1;
				}
			}
			if (options == StringSplitOptions.None || value.Length - start > 0)
			{
				if (this.buffer.Length == count)
				{
					Array.Resize<string>(ref this.buffer, this.buffer.Length * 2);
				}
				this.buffer[count] = value.Substring(start, value.Length - start);
				count++;
			}
			return count;
		}

		/// <summary>
		/// Applies the empty-piece filter both to pieces found before a match and to the trailing
		/// remainder.
		/// </summary>
		public int Split(string value, string separator, StringSplitOptions options)
		{
			int count = 0;
			int start = 0;
			int last = value.Length - separator.Length;
			for (int i = 0; i <= last; i++)
			{
				bool matched = true;
				for (int j = 0; j < separator.Length && j + i < value.Length; j++)
				{
					if (value[i + j] != separator[j])
					{
						matched = false;
						break;
					}
				}
				if (matched)
				{
					if (options == StringSplitOptions.None || i - start > 0)
					{
						this.buffer[count] = value.Substring(start, i - start);
						count++;
					}
					start = i + separator.Length;
					i += separator.Length - 1;
				}
			}
			if (options == StringSplitOptions.None || value.Length - start > 0)
			{
				this.buffer[count] = value.Substring(start, value.Length - start);
				count++;
			}
			return count;
		}

		public int SafeSplit(string value, string separator, StringSplitOptions options)
		{
			int count = 0;
			int start = 0;
			int last = value.Length - separator.Length;
			for (int i = 0; i <= last; i++)
			{
				bool matched = true;
				for (int j = 0; j < separator.Length && j + i < value.Length; j++)
				{
					if (value[i + j] != separator[j])
					{
						matched = false;
						break;
					}
				}
				if (matched)
				{
					if (options == StringSplitOptions.None || i - start > 0)
					{
						if (this.buffer.Length == count)
						{
							Array.Resize<string>(ref this.buffer, this.buffer.Length * 2);
						}
						this.buffer[count] = value.Substring(start, i - start);
						count++;
					}
					start = i + separator.Length;
					i += separator.Length - 1;
				}
			}
			if (options == StringSplitOptions.None || value.Length - start > 0)
			{
				if (this.buffer.Length == count)
				{
					Array.Resize<string>(ref this.buffer, this.buffer.Length * 2);
				}
				this.buffer[count] = value.Substring(start, value.Length - start);
				count++;
			}
			return count;
		}

		public int Split(string value, char[] separators, StringSplitOptions options)
		{
			int count = 0;
			int start = 0;
			for (int i = 0; i < value.Length; i++)
			{
				bool matched = false;
				for (int j = 0; j < separators.Length; j++)
				{
					if (value[i] == separators[j])
					{
						matched = true;
						break;
					}
				}
				if (matched)
				{
					if (options == StringSplitOptions.None || i - start > 0)
					{
						this.buffer[count] = value.Substring(start, i - start);
						count++;
					}
					start = i + 1;
				}
			}
			if (options == StringSplitOptions.None || value.Length - start > 0)
			{
				this.buffer[count] = value.Substring(start, value.Length - start);
				count++;
			}
			return count;
		}

		public int SafeSplit(string value, char[] separators, StringSplitOptions options)
		{
			int count = 0;
			int start = 0;
			for (int i = 0; i < value.Length; i++)
			{
				bool matched = false;
				for (int j = 0; j < separators.Length; j++)
				{
					if (value[i] == separators[j])
					{
						matched = true;
						break;
					}
				}
				if (matched)
				{
					if (options == StringSplitOptions.None || i - start > 0)
					{
						if (this.buffer.Length == count)
						{
							Array.Resize<string>(ref this.buffer, this.buffer.Length * 2);
						}
						this.buffer[count] = value.Substring(start, i - start);
						count++;
					}
					start = i + 1;
				}
			}
			if (options == StringSplitOptions.None || value.Length - start > 0)
			{
				if (this.buffer.Length == count)
				{
					Array.Resize<string>(ref this.buffer, this.buffer.Length * 2);
				}
				this.buffer[count] = value.Substring(start, value.Length - start);
				count++;
			}
			return count;
		}

		/// <summary>
		/// The same storage that Results returns; the SafeSplit methods may swap it for a larger
		/// array.
		/// </summary>
		public string[] buffer;
	}

	public class TexturePainter : MonoBehaviour
	{
		/// <summary>
		/// Both refTex and brushTex must be CPU-readable for GetPixels to work. The copy is RGBA32
		/// with no mipmaps and the linear flag set, so painting never changes the reference asset.
		/// </summary>
		private void Start()
		{
			this.tex = new Texture2D(this.refTex.width, this.refTex.height, TextureFormat.RGBA32, false, true);
			this.tex.SetPixels(this.refTex.GetPixels());
			this.tex.Apply();
			// Going through Renderer.material gives this renderer its own material instance, so
			// other objects sharing the material keep their texture.
			this.myRenderer.material.SetTexture(this.textureName, this.tex);
			// The brush pixels and size are cached once, so PaintSpot does not read the brush
			// texture on every hit.
			this.brush = this.brushTex.GetPixels();
			this.brushWidth = this.brushTex.width;
			this.brushHeight = this.brushTex.height;
		}

		/// <summary>
		/// The hit point becomes the lower-left corner of the brush patch. Unity only fills
		/// textureCoord usefully for hits on a MeshCollider.
		/// </summary>
		public void PaintSpot(RaycastHit hit)
		{
			int x = (int)(hit.textureCoord.x * this.tex.width);
			int y = (int)(hit.textureCoord.y * this.tex.height);
			// The patch is cut off at the right and top edges, so GetPixels never asks for pixels
			// outside the texture.
			int width = Mathf.Clamp(this.brushWidth, 0, this.tex.width - x);
			int height = Mathf.Clamp(this.brushHeight, 0, this.tex.height - y);
			Color[] pixels = this.tex.GetPixels(x, y, width, height);
			for (int i = 0; i < pixels.Length; i++)
			{
				// Each patch pixel is multiplied, channel by channel, by the brush pixel in the
				// same row and column. Index i is a row-major position in the clipped patch, so
				// row = i / width and column = i % width map to row * brushWidth + column. For
				// example, with brushWidth 8 clipped to width 5, i = 7 maps to row 1, column 2,
				// which is brush index 10.
				pixels[i] = this.brush[i / width * this.brushWidth + i % width] * pixels[i];
			}
			this.tex.SetPixels(x, y, width, height, pixels);
			// Uploads the whole texture to the GPU on every paint call.
			this.tex.Apply();
		}

		public Renderer myRenderer;

		public string textureName;

		public Texture2D refTex;

		/// <summary>
		/// The writable copy made in Start; painting only changes this texture.
		/// </summary>
		private Texture2D tex;

		public Texture2D brushTex;

		/// <summary>
		/// Brush colours in row-major order, brushWidth entries per row; the multiply can only keep
		/// or darken each channel.
		/// </summary>
		private Color[] brush;

		private int brushWidth;

		private int brushHeight;
	}
}
