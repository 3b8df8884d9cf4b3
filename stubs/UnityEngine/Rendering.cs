// Stand-in for the engine (Unity): renderers, materials, shaders, textures and meshes. Nothing is drawn:
// each holds the values the program gives it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public partial class Renderer : Component
	{
		Material[] _shared = new Material[0];
		public bool enabled { get; set; } = true;
		/// <summary>
		/// True whenever the renderer is enabled and its object active; in Unity, isVisible is true
		/// only while some camera sees the renderer.
		/// </summary>
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
		/// <summary>
		/// A box at the transform's position, sized by its lossy scale, whatever the mesh; Unity's
		/// bounds enclose the drawn mesh in world space.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }

		public Material sharedMaterial
		{
			get { return _shared.Length > 0 ? _shared[0] : null; }
			set { if (_shared.Length == 0) _shared = new Material[1]; _shared[0] = value; }
		}
		public Material[] sharedMaterials { get { return _shared.ToArray(); } set { _shared = value == null ? new Material[0] : value.ToArray(); } }
		// The first read gives this renderer its own copy, as the engine does.
		public Material material
		{
			get
			{
				if (_shared.Length > 0 && _shared[0] != null && !_shared[0]._instance)
					_shared[0] = new Material(_shared[0]) { _instance = true, name = _shared[0].name + " (Instance)" };
				return sharedMaterial;
			}
			set { sharedMaterial = value; }
		}
		public Material[] materials
		{
			get
			{
				for (int i = 0; i < _shared.Length; i++)
					if (_shared[i] != null && !_shared[i]._instance)
						_shared[i] = new Material(_shared[i]) { _instance = true, name = _shared[i].name + " (Instance)" };
				return sharedMaterials;
			}
			set { sharedMaterials = value; }
		}
	}
	public partial class MeshRenderer : Renderer { }
	public partial class ParticleRenderer : Renderer { }

	public partial class Shader : Object
	{
		/// <summary>
		/// Always gives a new shader with that name; Unity's Shader.Find returns null when no
		/// shader has the name.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public partial class Material : Object
	{
		internal bool _instance;
		readonly Dictionary<string, object> _props = new Dictionary<string, object>();
		public Shader shader { get; set; }

		public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			foreach (var p in source._props)
				_props[p.Key] = p.Value;
		}

		T Get<T>(string name, T fallback) { object v; return _props.TryGetValue(name, out v) && v is T ? (T)v : fallback; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

		/// <summary>
		/// Answers from the values set on this material, plus _Color and _MainTex; Unity asks the
		/// shader whether it declares the property.
		/// </summary>
		public bool HasProperty(string name) { return _props.ContainsKey(name) || name == "_Color" || name == "_MainTex"; }
		public void SetColor(string name, Color value) { _props[name] = value; }
		public Color GetColor(string name) { return Get(name, Color.white); }
		public void SetFloat(string name, float value) { _props[name] = value; }
		public void SetVector(string name, Vector4 value) { _props[name] = value; }
		public void SetTexture(string name, Texture value) { _props[name] = value; }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }
		public void SetTextureOffset(string name, Vector2 value) { _props[name + "_ST_offset"] = value; }
		public Vector2 GetTextureOffset(string name) { return Get(name + "_ST_offset", Vector2.zero); }
		public void SetTextureScale(string name, Vector2 value) { _props[name + "_ST_scale"] = value; }
		public Vector2 GetTextureScale(string name) { return Get(name + "_ST_scale", Vector2.one); }
		public bool SetPass(int pass) { return true; }
		protected internal override Object CloneAsset() { return new Material(this); }
	}

	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, DXT1 = 10, DXT5 = 12, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34 }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum FilterMode { Bilinear = 1 }
	public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }

	public partial class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public TextureWrapMode wrapMode { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public int anisoLevel { get; set; } = 1;
		public IntPtr GetNativeTexturePtr() { return new IntPtr(GetInstanceID()); }
		public int GetNativeTextureID() { return GetInstanceID(); }
	}

	public partial class Texture2D : Texture
	{
		Color[] _pixels;
		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			this.format = format;
			_pixels = new Color[width * height];
		}

		public Color[] GetPixels() { return _pixels.ToArray(); }
		public void SetPixels(Color[] colors) { _pixels = colors.ToArray(); }
		/// <summary>
		/// Neither overload uploads anything, and makeNoLongerReadable is ignored, so GetPixels
		/// keeps working; Unity sends the pixels to the GPU and then refuses reads.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
		public bool Resize(int w, int h) { width = w; height = h; _pixels = new Color[w * h]; return true; }

		// Takes the size from a PNG or JPEG file's header; the picture itself is not decoded.
		public bool LoadImage(byte[] data)
		{
			int w, h;
			if (!ImageSize(data, out w, out h))
				return false;
			Resize(w, h);
			return true;
		}

		/// <summary>
		/// Not part of Unity's API: reads a PNG's big-endian width and height from bytes 16 to 23,
		/// or walks a JPEG's segments to its first frame header, where height comes before width.
		/// </summary>
		public static bool ImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d.Length > 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
				h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
				return true;
			}
			if (d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				for (int i = 2; i + 9 < d.Length;)
				{
					if (d[i] != 0xFF)
						return false;
					int marker = d[i + 1];
					int len = d[i + 2] << 8 | d[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						h = d[i + 5] << 8 | d[i + 6];
						w = d[i + 7] << 8 | d[i + 8];
						return true;
					}
					i += 2 + len;
				}
			}
			return false;
		}
	}

	public partial class RenderTexture : Texture
	{
		public RenderBuffer colorBuffer { get { return new RenderBuffer(); } }
		public RenderBuffer depthBuffer { get { return new RenderBuffer(); } }
		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public bool isCubemap { get; set; }
		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
		public void MarkRestoreExpected() { }
		/// <summary>
		/// Each call makes a new texture, and ReleaseTemporary frees nothing; Unity hands out
		/// textures from a pool and takes them back on release.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default) { return new RenderTexture(width, height, depthBuffer, format); }
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public partial class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public int[] triangles { get; set; } = new int[0];
		public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; triangles = new int[0]; }
		public void RecalculateBounds() { }
		protected internal override Object CloneAsset()
		{
			var m = (Mesh)base.CloneAsset();
			m.vertices = vertices.ToArray();
			m.triangles = triangles.ToArray();
			return m;
		}
	}

	public partial class MeshFilter : Component
	{
		Mesh _mesh;
		public Mesh sharedMesh { get { return _mesh; } set { _mesh = value; } }
		/// <summary>
		/// Gives the shared mesh itself, or a new empty one if none is set; Unity's mesh getter
		/// first swaps in a copy owned by this filter.
		/// </summary>
		public Mesh mesh { get { return _mesh ?? (_mesh = new Mesh()); } set { _mesh = value; } }
	}

	public partial class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
	}

	public partial class GUITexture : Behaviour
	{
		public Texture texture { get; set; }
		public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
	}
	// Immediate-mode GUI: OnGUI is never called here, so no button is ever pressed.
	public static partial class GUI
	{
		public static bool Button(Rect position, string text) { return false; }
	}

	public partial class TextMesh : Component
	{
		public string text { get; set; } = "";
		public int fontSize { get; set; }
		public float characterSize { get; set; } = 1f;
		public Color color { get; set; } = Color.white;
	}

	public enum FogMode { Linear = 1, ExponentialSquared = 3 }
	public enum AudioRolloffMode { Linear = 1 }
	public enum LightmapsMode { Single }
	public class LightmapData
	{
		public Texture2D lightmapFar { get; set; }
	}
	public static class LightmapSettings
	{
		public static LightmapsMode lightmapsMode { get; set; }
		public static LightmapData[] lightmaps { get; set; }
	}
	public static partial class RenderSettings
	{
		public static bool fog { get; set; }
		public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
		public static Color fogColor { get; set; }
		public static float fogDensity { get; set; }
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300f;
		public static Color ambientLight { get; set; }
		public static float haloStrength { get; set; }
		public static float flareStrength { get; set; }
		public static Material skybox { get; set; }
	}

	public static partial class GL
	{
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
		public static void Viewport(Rect pixelRect) { }
		public static void InvalidateState() { }
		public static void IssuePluginEvent(int eventID) { }
	}

	public static partial class Graphics
	{
		/// <summary>
		/// No blit copies or draws: dest is unchanged and the material never runs, unlike Unity,
		/// which renders source into dest.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
		public static void BlitMultiTap(Texture source, RenderTexture dest, Material mat, params Vector2[] offsets) { }
		public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Material mat = null) { }
	}

	public partial struct LayerMask
	{
		static readonly string[] _names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Interface", "Hud" };
		public int value;
		public static implicit operator int(LayerMask m) { return m.value; }
		public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
		public static int NameToLayer(string layerName) { return Array.IndexOf(_names, layerName); }
	}

	public partial class ParticleEmitter : Component
	{
		public bool enabled { get; set; } = true;
		public float minSize { get; set; }
		public float maxSize { get; set; }
		public Vector3 worldVelocity { get; set; }
	}

	public partial class AudioClip : Object
	{
		public float length { get; set; }
	}
	// Nothing is heard, but the play position runs on in real time: a clip that doesn't loop ends
	// when its length has passed.
	public partial class AudioSource : Behaviour
	{
		AudioClip _clip;
		float _position, _since;
		bool _playing;
		public AudioClip clip { get { return _clip; } set { _clip = value; Stop(); } }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool isPlaying { get { return _playing && (loop || time < _clip.length); } }
		public float time
		{
			get
			{
				if (!_playing)
					return _position;
				float t = _position + Time.realtimeSinceStartup - _since;
				return _clip.length <= 0 ? 0 : loop ? t % _clip.length : Mathf.Min(t, _clip.length);
			}
			set { _position = value; _since = Time.realtimeSinceStartup; }
		}
		public AudioRolloffMode rolloffMode { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public void Play()
		{
			if (_clip == null)
				return;
			float at = time < _clip.length ? time : 0;
			_playing = true;
			time = at;
		}
		public void Stop() { _playing = false; _position = 0; }
		public void Pause() { _position = time; _playing = false; }
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
	}
	public partial class AudioListener : Behaviour { }

	public static partial class GUI
	{
		public static Color color { get; set; } = Color.white;
		public static void Box(Rect position, string text) { }
	}
}
