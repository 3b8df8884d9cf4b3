using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Evrerel;

/// <summary>
/// Tiled high-detail planet surface: a cube sphere of six faces (diameter 1, like the "Surface"
/// object it replaces), one child per layer (surface, clouds) and face. Each face texture of a layer
/// comes from the tile file "<base>/<property>_<face>_<level>.zlib" that the purchased hi-detail
/// surface ("HD" + lower-case base) unpacks into its folder in the store's storage; the level
/// follows the camera distance up to the LOD given to Init and the draw-level limit. The surface
/// is ready once the main layer's faces of the wanted level are loaded.
/// </summary>
public class HiSurface : MonoBehaviour
{
	const int Grid = 16;
	static readonly Vector3[] FaceNormals = { Vector3.right, -Vector3.right, Vector3.up, -Vector3.up, Vector3.forward, -Vector3.forward };

	class Layer
	{
		public List<string> props;
		public Material[] faces = new Material[6];
		public Transform root;
	}

	readonly List<Layer> _layers = new List<Layer>();
	string _baseName;
	int _lod;
	int _drawLevelLimit = int.MaxValue;
	int _level = -1;

	public Camera objCamera { get; set; }
	public Transform objLight { get; set; }
	public float distanceValue { get; set; }

	public void Init(string textureBaseName, int lod, int prefixPart)
	{
		_baseName = textureBaseName;
		_lod = lod;
	}

	public int AddLayer(List<string> textureProps, string shaderName, string layerName)
	{
		var layer = new Layer { props = textureProps, root = new GameObject(layerName).transform };
		layer.root.parent = transform;
		layer.root.localPosition = Vector3.zero;
		for (int f = 0; f < 6; f++)
		{
			var face = new GameObject(layerName + f);
			face.transform.parent = layer.root;
			face.transform.localPosition = Vector3.zero;
			face.AddComponent<MeshFilter>().mesh = FaceMesh(FaceNormals[f]);
			layer.faces[f] = face.AddComponent<MeshRenderer>().material = new Material(Shader.Find(shaderName));
		}
		_layers.Add(layer);
		_level = -1;
		return _layers.Count - 1;
	}

	static Mesh FaceMesh(Vector3 n)
	{
		Vector3 u = new Vector3(n.y, n.z, n.x), v = Vector3.Cross(n, u);
		var vertices = new Vector3[(Grid + 1) * (Grid + 1)];
		var uv = new Vector2[vertices.Length];
		var triangles = new int[Grid * Grid * 6];
		for (int y = 0, i = 0; y <= Grid; y++)
			for (int x = 0; x <= Grid; x++, i++)
			{
				float s = (float)x / Grid, t = (float)y / Grid;
				vertices[i] = (n + (2 * s - 1) * u + (2 * t - 1) * v).normalized * 0.5f;
				uv[i] = new Vector2(s, t);
			}
		for (int y = 0, k = 0; y < Grid; y++)
			for (int x = 0; x < Grid; x++, k += 6)
			{
				int i = y * (Grid + 1) + x;
				triangles[k] = i; triangles[k + 1] = i + Grid + 1; triangles[k + 2] = i + 1;
				triangles[k + 3] = i + 1; triangles[k + 4] = i + Grid + 1; triangles[k + 5] = i + Grid + 2;
			}
		var mesh = new Mesh();
		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.triangles = triangles;
		mesh.RecalculateBounds();
		return mesh;
	}

	string TilePath(string prop, int face, int level)
	{
		return Path.Combine(StoreEntry.StorageDir(), "HD" + _baseName.ToLower(), _baseName, prop.TrimStart('_') + "_" + face + "_" + level + ".zlib");
	}

	/// <summary>
	/// Level 0 from one planet diameter away; one level more each time the distance halves.
	/// </summary>
	int WantedLevel()
	{
		int level = distanceValue > 0 ? (int)Mathf.Log(1 / distanceValue, 2) : _lod;
		return Mathf.Clamp(level, 0, Mathf.Min(_lod, _drawLevelLimit));
	}

	void Update()
	{
		int level = WantedLevel();
		if (level == _level)
			return;
		_level = level;
		foreach (var layer in _layers)
			for (int f = 0; f < 6; f++)
				foreach (var prop in layer.props)
				{
					var material = layer.faces[f];
					var path = TilePath(prop, f, level);
					if (TextureManager.Instance.FileExists(path))
					{
						var t = TextureManager.Instance.GetTexture(path, 4096, tex => material.SetTexture(prop, tex));
						if (t != null)
							material.SetTexture(prop, t);
					}
				}
	}

	public bool IsReady
	{
		get
		{
			if (_layers.Count == 0 || _level < 0)
				return false;
			for (int f = 0; f < 6; f++)
				foreach (var prop in _layers[0].props)
					if (TextureManager.Instance.GetTextureSimple(TilePath(prop, f, _level), 4096) == null)
						return false;
			return true;
		}
	}

	public void ResetDrawLevelLimit()
	{
		_drawLevelLimit = int.MaxValue;
	}

	public void SetDrawLevelLimit(int level)
	{
		_drawLevelLimit = level;
	}

	public void SetColorForLayer(int layer, Color color)
	{
		foreach (var material in _layers[layer].faces)
			material.color = color;
	}

	public void SetLightDir(Vector4 dirW0)
	{
		foreach (var layer in _layers)
			foreach (var material in layer.faces)
				material.SetVector("_LightPos", dirW0);
	}

	public void SetSunDirection(Color packedSunDir)
	{
		foreach (var layer in _layers)
			foreach (var material in layer.faces)
				material.SetColor("_SunDirection", packedSunDir);
	}

	/// <summary>
	/// Turns a layer (clouds) about the planet axis; an unknown layer (-1) is ignored.
	/// </summary>
	public void SetAngleRotForLayer(float degrees, int layer)
	{
		if (layer >= 0 && layer < _layers.Count)
			_layers[layer].root.localRotation = Quaternion.AngleAxis(degrees, Vector3.up);
	}
}
