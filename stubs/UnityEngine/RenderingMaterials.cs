// Stand-in for Unity's shaders, materials and textures (UnityEngine): objects that keep the values set on them.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class Shader : Object
	{
		private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
		private static readonly Dictionary<string, Shader> Shaders = new Dictionary<string, Shader>();
		private static readonly Dictionary<int, object> Globals = new Dictionary<int, object>();

		public static int PropertyToID(string name)
		{
			lock (Ids)
			{
				if (!Ids.TryGetValue(name, out int id))
				{
					id = Ids.Count + 1;
					Ids[name] = id;
				}
				return id;
			}
		}

		/// <summary>
		/// An unknown name makes and caches a new shader here, so this never gives null, unlike
		/// Unity, which returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name)
		{
			if (!Shaders.TryGetValue(name, out Shader shader))
			{
				shader = new Shader { name = name };
				Shaders[name] = shader;
			}
			return shader;
		}

		// The camera's color buffer stands set, as the render pipeline sets it each frame.
		public static Texture GetGlobalTexture(int nameID)
		{
			if (Globals.TryGetValue(nameID, out object value))
			{
				return value as Texture;
			}
			return nameID == PropertyToID("_CameraColorTexture") ? new RenderTexture(Screen.width, Screen.height, 0) : null;
		}
	}

	public class MaterialPropertyBlock
	{
		internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

		public void Clear() => values.Clear();
		public void SetFloat(int nameID, float value) => values[nameID] = value;
		public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
		public Vector4 GetVector(int nameID) => values.TryGetValue(nameID, out object v) && v is Vector4 f ? f : Vector4.zero;
	}

	public class Material : Object
	{
		private readonly Dictionary<int, object> values = new Dictionary<int, object>();
		private readonly HashSet<string> keywords = new HashSet<string>();

		public Shader shader;
		public int renderQueue = 2000;

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : "Material";
		}

		public Material(Material source)
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}
			shader = source.shader;
			renderQueue = source.renderQueue;
			name = source.name;
			foreach (KeyValuePair<int, object> pair in source.values)
			{
				values[pair.Key] = pair.Value;
			}
			keywords.UnionWith(source.keywords);
		}

		public Color color
		{
			get => GetColor("_Color");
			set => SetColor("_Color", value);
		}

		public void SetFloat(int nameID, float value) => values[nameID] = value;
		public float GetFloat(int nameID) => values.TryGetValue(nameID, out object v) && v is float f ? f : 0f;

		public void SetColor(int nameID, Color value) => values[nameID] = value;
		public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
		public Color GetColor(int nameID) => values.TryGetValue(nameID, out object v) && v is Color c ? c : Color.white;
		public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));

		public void SetVector(int nameID, Vector4 value) => values[nameID] = value;

		public void SetTexture(int nameID, Texture value) => values[nameID] = value;
		public Texture GetTexture(int nameID) => values.TryGetValue(nameID, out object v) ? v as Texture : null;

		public void SetTextureOffset(int nameID, Vector2 value) => values[-nameID] = value;
		public void SetTextureOffset(string name, Vector2 value) => SetTextureOffset(Shader.PropertyToID(name), value);

		public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		private Color32[] pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new Color32[Math.Max(width, 0) * Math.Max(height, 0)];
		}

		// Nothing is drawn: reading back the active render texture gives its blank pixels.
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
		{
		}

		public void Apply()
		{
		}

		// A real PNG (8-bit RGBA) of the pixels kept, bottom row last as Unity writes it.
		public byte[] EncodeToPNG()
		{
			using MemoryStream raw = new MemoryStream();
			for (int y = height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels[y * width + x];
					raw.WriteByte(c.r);
					raw.WriteByte(c.g);
					raw.WriteByte(c.b);
					raw.WriteByte(c.a);
				}
			}
			using MemoryStream packed = new MemoryStream();
			using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Fastest, true))
			{
				raw.Position = 0;
				raw.CopyTo(z);
			}
			using MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			byte[] header = new byte[13];
			WriteBigEndian(header, 0, (uint)width);
			WriteBigEndian(header, 4, (uint)height);
			header[8] = 8;
			header[9] = 6;
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", packed.ToArray());
			WriteChunk(png, "IEND", Array.Empty<byte>());
			return png.ToArray();
		}

		private static void WriteBigEndian(byte[] buffer, int offset, uint value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		private static void WriteChunk(Stream stream, string type, byte[] data)
		{
			byte[] head = new byte[8];
			WriteBigEndian(head, 0, (uint)data.Length);
			for (int i = 0; i < 4; i++)
			{
				head[4 + i] = (byte)type[i];
			}
			stream.Write(head, 0, 8);
			stream.Write(data, 0, data.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < 8 + data.Length; i++)
			{
				crc ^= i < 8 ? head[i] : data[i - 8];
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
				}
			}
			byte[] tail = new byte[4];
			WriteBigEndian(tail, 0, crc ^ 0xFFFFFFFF);
			stream.Write(tail, 0, 4);
		}
	}

	public enum RenderTextureFormat
	{
		Default = 7
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		public int depth;
		public RenderTextureFormat format;

		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth)
		{
			this.format = format;
		}

		// Frees the GPU side; the object stays usable.
		public void Release()
		{
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture;
		public Rect rect;
		public Vector2 pivot;
		public float pixelsPerUnit = 100f;

		/// <summary>
		/// Centred on the origin whatever the pivot; Unity offsets the centre by the pivot, so a
		/// sprite pivoted at its bottom-left corner has bounds centred at half its size.
		/// </summary>
		public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			// The pivot is given normalized and kept in pixels, as Unity does.
			return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "Sprite" };
		}
	}

	public class Mesh : Object
	{
		public Bounds bounds = new Bounds(Vector3.zero, Vector3.one);
	}

	public static class Graphics
	{
		/// <summary>
		/// In this stub both Blit overloads draw nothing and leave RenderTexture.active unchanged.
		/// Unity copies source into dest, through the material's shader when one is given, and
		/// leaves dest as the active render target.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest)
		{
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
		}

		public static void SetRenderTarget(RenderTexture rt)
		{
			RenderTexture.active = rt;
		}
	}

	public static class GL
	{
		/// <summary>
		/// Empty here, unlike Unity, where it clears the active render target's depth and/or color.
		/// </summary>
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
		}
	}
}
