// Stand-in for Unity's renderer-side types (Shader, Material, textures, Sprite, Mesh, renderers, Camera, Light, Canvas, RenderSettings, GUIText, Screen, ParticleSystem): no drawing; materials are property bags, textures hold real pixels.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public class Shader : Object
	{
		static Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();

		public static Shader Find(string name)
		{
			Shader s;
			// Any name yields a cached shader here; Unity's Shader.Find returns null for a shader
			// it cannot find.
			if (!s_Found.TryGetValue(name, out s))
			{
				s = new Shader();
				s.name = name;
				s_Found[name] = s;
			}
			return s;
		}
	}

	public class Material : Object
	{
		class Property { public string name; public Vector4 value; public Texture texture; }

		public Shader shader;
		public int renderQueue = 2000;
		List<Property> properties = new List<Property>();

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			renderQueue = source.renderQueue;
			foreach (Property p in source.properties)
				properties.Add(new Property { name = p.name, value = p.value, texture = p.texture });
		}

		Property Get(string n, bool make)
		{
			foreach (Property p in properties)
				if (p.name == n)
					return p;
			if (!make)
				return null;
			Property q = new Property { name = n };
			properties.Add(q);
			return q;
		}

		/// <summary>
		/// True once any Set call used the name; Unity's HasProperty instead asks whether the
		/// shader declares the property.
		/// </summary>
		public bool HasProperty(string n) { return Get(n, false) != null; }
		public void SetFloat(string n, float f) { Get(n, true).value = new Vector4(f, 0, 0, 0); }
		public float GetFloat(string n) { return GetVector(n).x; }
		public void SetVector(string n, Vector4 v) { Get(n, true).value = v; }
		public Vector4 GetVector(string n) { Property p = Get(n, false); return p == null ? new Vector4(0, 0, 0, 0) : p.value; }
		public void SetColor(string n, Color c) { SetVector(n, new Vector4(c.r, c.g, c.b, c.a)); }
		public Color GetColor(string n) { Vector4 v = GetVector(n); return new Color(v.x, v.y, v.z, v.w); }
		public void SetTexture(string n, Texture t) { Get(n, true).texture = t; }
		public Texture GetTexture(string n) { Property p = Get(n, false); return p == null ? null : p.texture; }

		public void SetTextureOffset(string n, Vector2 offset)
		{
			Property p = Get(n + "_ST", false);
			Vector4 st = p == null ? new Vector4(1, 1, 0, 0) : p.value;
			SetVector(n + "_ST", new Vector4(st.x, st.y, offset.x, offset.y));
		}
		public Vector2 GetTextureOffset(string n) { Vector4 st = GetVector(n + "_ST"); return new Vector2(st.z, st.w); }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
	}

	public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
	public enum RenderTextureFormat { Default = 7 }
	public enum RenderTextureReadWrite { Default, Linear, sRGB }

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		public float mipMapBias;
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			this.width = width;
			this.height = height;
			// Format and mipChain are ignored and pixels stay floats, so values are not rounded to
			// steps of 1/255 as Unity stores RGBA32 pixels.
			pixels = new Color[width * height];
		}

		int Index(int x, int y) { return ((y % height + height) % height) * width + (x % width + width) % width; }
		public Color GetPixel(int x, int y) { return pixels[Index(x, y)]; }
		public void SetPixel(int x, int y, Color c) { pixels[Index(x, y)] = c; }
		public Color[] GetPixels() { return (Color[])pixels.Clone(); }
		public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, pixels.Length); }
		/// <summary>
		/// Empty: makeNoLongerReadable does not stop later GetPixel calls here as it does in Unity.
		/// </summary>
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

		public void ReadPixels(Rect source, int destX, int destY)
		{
			RenderTexture rt = RenderTexture.active;
			Color[] src = rt.pixels;
			int sx = (int)source.x, sy = (int)source.y;
			for (int j = 0; j < (int)source.height; j++)
				for (int i = 0; i < (int)source.width; i++)
				{
					int x = sx + i, y = sy + j, dx = destX + i, dy = destY + j;
					if (x >= 0 && y >= 0 && x < rt.width && y < rt.height && dx >= 0 && dy >= 0 && dx < width && dy < height)
						pixels[dy * width + dx] = src[y * rt.width + x];
				}
		}

		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			for (int y = height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < width; x++)
				{
					Color c = pixels[y * width + x];
					raw.WriteByte(Byte(c.r));
					raw.WriteByte(Byte(c.g));
					raw.WriteByte(Byte(c.b));
					raw.WriteByte(Byte(c.a));
				}
			}
			MemoryStream z = new MemoryStream();
			using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true))
				raw.WriteTo(zs);
			byte[] ihdr = new byte[13];
			BigEndian(ihdr, 0, (uint)width);
			BigEndian(ihdr, 4, (uint)height);
			ihdr[8] = 8;
			ihdr[9] = 6;
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			Chunk(png, "IHDR", ihdr);
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static byte Byte(float v) { return (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f); }
		static void BigEndian(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] b = new byte[data.Length + 12];
			BigEndian(b, 0, (uint)data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, b, 4);
			data.CopyTo(b, 8);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < b.Length - 4; i++)
			{
				crc ^= b[i];
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			BigEndian(b, b.Length - 4, ~crc);
			s.Write(b, 0, b.Length);
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		public int depth;
		public RenderTextureFormat format;
		public int antiAliasing = 1;
		Color[] m_Pixels;

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
			this.format = format;
		}

		internal Color[] pixels
		{
			get
			{
				if (m_Pixels == null)
				{
					m_Pixels = new Color[width * height];
					Array.Fill(m_Pixels, Color.black);
				}
				return m_Pixels;
			}
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			// Rect and pivot are dropped; only the texture is kept.
			Sprite s = new Sprite();
			s.texture = texture;
			return s;
		}
	}

	public class Mesh : Object
	{
		/// <summary>
		/// These arrays are handed out directly, so editing one edits the mesh, while Unity's
		/// getters return copies.
		/// </summary>
		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];

		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[vertices.Length];
			for (int i = 0; i + 2 < triangles.Length; i += 3)
			{
				int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
				Vector3 f = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
				n[a] += f;
				n[b] += f;
				n[c] += f;
			}
			for (int i = 0; i < n.Length; i++)
				n[i] = n[i].normalized;
			normals = n;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		/// <summary>
		/// Returns the shared mesh itself; Unity's mesh getter gives the filter its own copy on
		/// first use.
		/// </summary>
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public string sortingLayerName = "Default";
		public int sortingOrder;
		[SerializeField] Material m_Material;
		[NonSerialized] bool m_OwnMaterial;

		public Material sharedMaterial { get { return m_Material; } set { m_Material = value; m_OwnMaterial = false; } }

		public Material material
		{
			get
			{
				if (!m_OwnMaterial && m_Material != null)
				{
					m_Material = new Material(m_Material);
					m_Material.name += " (Instance)";
					m_OwnMaterial = true;
				}
				return m_Material;
			}
			set { m_Material = value; m_OwnMaterial = true; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public enum CameraClearFlags { Skybox = 1, Depth = 3 }

	[Flags]
	public enum DepthTextureMode { None = 0, Depth = 1 }

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		/// <summary>
		/// A fixed default here, while Unity derives the default aspect from the screen or target
		/// size.
		/// </summary>
		public float aspect = 1f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float depth;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public DepthTextureMode depthTextureMode;
		public RenderTexture targetTexture;

		public float fov { get { return fieldOfView; } set { fieldOfView = value; } }

		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType<Camera>())
					if (c.enabled && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera"))
						return c;
				return null;
			}
		}

		/// <summary>
		/// Render leaves targetTexture's pixels untouched, unlike Unity, which draws the scene into
		/// it.
		/// </summary>
		public void Render() { }
	}

	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1f;
	}

	public class Canvas : Behaviour { }

	public static class RenderSettings
	{
		public static Material skybox;
	}

	public class GUIElement : Behaviour { }

	public class GUIText : GUIElement
	{
		public string text = "";
	}

	public static class Screen
	{
		public static bool lockCursor;
	}

	public class ParticleSystem : Component
	{
		public float emissionRate;
	}
}
