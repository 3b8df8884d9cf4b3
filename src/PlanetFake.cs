/*
 * Renders a lightweight planet in a Unity scene. Start builds a surface material for this planet,
 * finds which optional textures its shader accepts and loads them at a platform-dependent size;
 * for Earth it may also set up a high-detail surface and a container for protuberances. Each
 * frame, Update measures how large the planet looks on screen, and UpdateMesh uses that to pick a
 * mesh level and choose between the low and high surfaces. Update then passes sun direction,
 * rotation and cloud scroll to the material and places the atmosphere and glow quads in front of
 * the camera. OnDestroy returns the textures Start loaded and destroys the material it made.
 */
using UnityEngine;

public class PlanetFake : MonoBehaviour
{
	public const int TEXTURE_COUNT = 4;
	/// <summary>
	/// Slot i is bound to the shader property "_" + name + "Tex", so index 2 is the clouds slot
	/// that Update checks before scrolling.
	/// </summary>
	private static string[] _textureString = new string[]{"Main", "Night", "Clouds", "Bump"};
	/// <summary>
	/// Slot 0 is assumed present; Start overwrites slots 1 to 3 with whether the surface shader has
	/// the matching property.
	/// </summary>
	private bool[] _hasTexture = new bool[] { true, false, false, false};
	/// <summary>
	/// The textures Start read from the texture files, which this planet frees; resource textures
	/// are shared assets and are left alone.
	/// </summary>
	private Texture[] _loadedTextures = new Texture[TEXTURE_COUNT];
	/// <summary>
	/// Indexed by the size category Start picks from the platform.
	/// </summary>
	private static int[] TextureDesiredSizes = new int[] {256, 512, 1024, 2048};
	private bool _hasLightPos;
	private bool _hasSunDirection;
	private Transform _atmosphereTransform;
	private Transform _surfaceTransform;
	private Transform _glow1Transform;
	private Transform _glow2Transform;
	private int _currentLodIndex = 0;
	public Transform Sun;
	public Camera MainCamera;
	public float RotateSpeed = 1.0f;
	public float CloudsRotateSpeed = 1.2f;
	public Mesh[] MeshLods;
	public Color AtmosphereColor;
	public Color CloudsColor;
	public Color PlanetColor;
	public float AtmosphereFactor = 4.0f;
	public string TextureBaseName;
	public Shader SurfaceShader;
	public bool HasAtmosphere;

	public bool HasProtos;
	public Transform protosTransform;
	private float timeProto;
	private ProtoStorage protoStorage;
	/// <summary>
	/// Starts tiny so the first burst fires on the first frame; Update redraws it after each burst.
	/// </summary>
	float timeProtoLimit = 0.001f;

	/// <summary>
	/// Runs before Start, so the atmosphere exists from the outset; CreateAtmosphere reads
	/// MainCamera, which must already be assigned.
	/// </summary>
	private void Awake()
	{
		if (HasAtmosphere)
			CreateAtmosphere();
	}

	private GameObject _surfaceTransformGameObject;
	public bool useHiSurface = false;
	private HiSurface _hiSurface;
	public float cameraTangent = 0.0f;
	public float inverseCameraTangent = 0.0f;
	private float elapsedTime = 0.0f;
	private GameObject raGroup;
	private AtmosphereFromSpace atmosphereFromSpace;
	private GroundFromSpace groundFromSpace;
	private int _cloudsLayerForHiSurface = -1;

	/// <summary>
	/// Must run before Update, which uses _surfaceTransform and its material without checks; a
	/// child named "Surface" is required.
	/// </summary>
	private void Start()
	{
		// For a 60 degree view, tan 30 degrees is about 0.577, so the inverse Update multiplies by
		// is about 1.73.
		cameraTangent = Mathf.Tan (Mathf.Deg2Rad * MainCamera.fieldOfView * 0.5f);
		inverseCameraTangent = 1f / cameraTangent;
		// With no base name given, the object name is used with its first letter uppercased, so
		// "earth" becomes "Earth".
		if (TextureBaseName == null || TextureBaseName.Length == 0)
			TextureBaseName = char.ToUpper(name[0]) + name.Substring(1);

		_surfaceTransform = gameObject.transform.Find("Surface");
		// A material per planet keeps colours and textures out of the shared asset; OnDestroy
		// destroys it.
		_surfaceTransform.renderer.sharedMaterial = new Material(SurfaceShader);
		
		_surfaceTransformGameObject = _surfaceTransform.gameObject;
		var mat = _surfaceTransform.renderer.sharedMaterial;
		// Cached once so Update skips setting light values the shader lacks.
		_hasLightPos = mat.HasProperty("_LightPos");
		_hasSunDirection = mat.HasProperty("_SunDirection");
		
		for (int i = 1; i < TEXTURE_COUNT; i++)
			_hasTexture[i] = mat.HasProperty("_" + _textureString[i] + "Tex");
		
		if (_hasTexture[2]) mat.SetColor("_CloudsCol", CloudsColor);

		_atmosphereTransform = gameObject.transform.Find("Atmosphere");
		if (_atmosphereTransform != null)
		{
			_atmosphereTransform.renderer.material.color = AtmosphereColor;
		}
		
		_glow1Transform = gameObject.transform.Find("Glow1");
		_glow2Transform = gameObject.transform.Find("Glow2");
		if (_glow1Transform)
			_glow1Transform.gameObject.renderer.sharedMaterial.shader = Shader.Find("SunGlow");
		if (_glow2Transform)
			_glow2Transform.gameObject.renderer.sharedMaterial.shader = Shader.Find("SunGlow");
		
		// Built only for the object named exactly "Earth" when the platform flag and useHiSurface
		// allow; it starts inactive and UpdateMesh enables it each frame as needed.
		if (name == "Earth" && FeaturesAvailability.HiSurfaceCapable && useHiSurface)
		{
			// высокополигональная поверхность
			var hiSurfGO = new GameObject();
			hiSurfGO.SetActive (false);
			// Loading
			_hiSurface = hiSurfGO.AddComponent<HiSurface>();
			int lod = 3; // Dissect - выуст, если нужно использовать Dissect вместо основного
			int prefixPart  = 5; // индекс префикса в TextureName = "planety/@1/@2_@3_@4.zlib"
			_hiSurface.Init(char.ToUpper(name[0]) + name.Substring(1), lod, prefixPart);
			var surfaceTexturesNames = new System.Collections.Generic.List<string>();
			surfaceTexturesNames.Add("_MainTex"); surfaceTexturesNames.Add("_BumpTex"); surfaceTexturesNames.Add ("_NightTex"); 
			surfaceTexturesNames.Add("_WatermaskTex");
			_hiSurface.AddLayer(surfaceTexturesNames, "TileShader/DayNightBumpWater", "MainSurface"); // Обычные тексты
			_hiSurface.transform.parent = this.gameObject.transform;
		}
		
		// Загрузка текстур
		int texSizesCategory = 2;
		// Category 0 (256) on iPhone without vertex programs, 2 (1024) on other iPhones, 3 (2048)
		// on every other platform.
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			if (!FeaturesAvailability.SupportVertexProgram) {
				texSizesCategory = 0;
			}
		} else {
			texSizesCategory = 3;
		}
		Texture2D tempTex = null;
		string texname;
		for (int i = 0; i != TEXTURE_COUNT; i++) 
		if (_hasTexture[i]) {
			// A texture handed back through tempTex is bound as is; otherwise the returned name is
			// loaded and recorded in _loadedTextures, which OnDestroy frees. tempTex is reset each
			// pass so one slot's texture isn't reused for the next.
			texname = PlanetUtils.GetTextureName(TextureBaseName, _textureString[i], 0, out tempTex);
			string propName = "_" + _textureString[i] + "Tex";
			if(tempTex != null)
				mat.SetTexture(propName, tempTex);
			else if(texname != null)
				mat.SetTexture(propName, _loadedTextures[i] = Evrerel.TextureManager.Instance.LoadTextureSynch(texname, TextureDesiredSizes[texSizesCategory], true));
			tempTex = null;
		}

		// Set textures & colors
		mat.color = PlanetColor; // Planet Color = Atmosphere

		// The planet colour darkened by 0.1 in red and 0.3 in green and blue, clamped to 0..1:
		// (0.5, 0.2, 0.8) gives (0.4, 0, 0.5).
		Color color = Color.white;
		color.r = Mathf.Clamp01(PlanetColor.r - 0.1f);
		color.g = Mathf.Clamp01(PlanetColor.g - 0.3f);
		color.b = Mathf.Clamp01(PlanetColor.b - 0.3f);
		mat.SetColor("_BackColor", color);

		// The container sits under the surface on its layer with unit scale, so spawned effects
		// turn with the surface and are drawn by the same cameras.
		if(HasProtos)
		{
			protoStorage = ProtoStorage.FindOrCreateStorage();
			GameObject protosObject = new GameObject();
			protosObject.name = "Protuberances";
			protosObject.transform.parent = _surfaceTransform.transform;
			protosObject.layer = _surfaceTransform.gameObject.layer;
			protosTransform = protosObject.transform;
			protosTransform.localScale = new Vector3(1f, 1f, 1f);
			protosTransform.localPosition = Vector3.zero;
		}
	}

	/// <summary>
	/// Without Start there is nothing to clean up. Each used slot is unbound first, then freed only
	/// if it holds the texture Start loaded itself; textures that came back ready-made are left
	/// alone.
	/// </summary>
	private void OnDestroy()
	{
		if (_surfaceTransform == null) return;
		
		var mat = _surfaceTransform.renderer.sharedMaterial;
		for (int i = 0; i != TEXTURE_COUNT; i++)
		if (_hasTexture[i]) {
			var tex = mat.GetTexture("_" + _textureString[i] + "Tex");
			mat.SetTexture("_" + _textureString[i] + "Tex", null);
			if (tex == _loadedTextures[i])
				Evrerel.TextureManager.Instance.FreeTextureMemory(tex);
		}
		// The material was made for this planet in Start.
		Destroy(mat);
	}

	~PlanetFake()
	{
	}
	
	public void UpdateMesh(float planetScreenSize)
	{
		// The level is the index just below the first Planet.LOD threshold the size falls short
		// of, or the last index if none. With thresholds 0, 0.1, 0.3 and size 0.2, the loop stops
		// at i = 2 and picks level 1.
		int detail = Planet.LOD.Length-1;
		for (int i = 1; i <= Planet.LOD.Length - 1; i++)
		if (planetScreenSize < Planet.LOD[i]) {
			detail = i-1;
			break;
		}
		// Clamping keeps the index valid when the LOD table is longer than MeshLods.
		if (_currentLodIndex != detail)
			_currentLodIndex = Mathf.Clamp(detail, 0, MeshLods.Length-1);

		_surfaceTransform.gameObject.GetComponent<MeshFilter>().sharedMesh = MeshLods[_currentLodIndex];
		// ВНИМАНИЕ - если Level не содержит Фейковой планеты - обнаружится NullException в методе
		// (т.е. у этого объекта не будет компонентов - MeshFilter и Renderer)
	
		if (HiSurfExists)
		{
			// Enabled only above Planet.HiSurfaceLOD and when high-detail data is available. Until
			// it is ready it is shrunk to a tenth and the low mesh stays on; once ready it takes
			// full size and the low mesh is turned off.
			bool canEnableHiSurface = planetScreenSize >= Planet.HiSurfaceLOD && PlanetUtils.HasHiSurface("earth");
			_hiSurface.gameObject.SetActive (canEnableHiSurface);
			bool showHiSurface = _hiSurface.IsReady;
			bool showLowSurface = !_hiSurface.gameObject.activeSelf || !_hiSurface.IsReady;
	
			if (showHiSurface)
				_hiSurface.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
			else
				_hiSurface.transform.localScale = new Vector3 (0.1f, 0.1f, 0.1f);
	
			if (_surfaceTransformGameObject.activeSelf != showLowSurface)
				_surfaceTransformGameObject.SetActive (showLowSurface);
		} else
		{
			if (!_surfaceTransformGameObject.activeSelf)
				_surfaceTransformGameObject.SetActive (true);
		}

	}

	public bool HiSurfExists { get { return _hiSurface != null; } }
	public bool HiSurfActive { get { return HiSurfExists && _hiSurface.gameObject.activeInHierarchy; } }

	/// <summary>
	/// Hands both shader components the camera transform; Update rescales the group to the surface
	/// size each frame.
	/// </summary>
	public void CreateAtmosphere()
	{
		raGroup = (GameObject)Instantiate(Resources.Load("RealAtmosphere", typeof(GameObject)));
		raGroup.transform.parent = transform;
		raGroup.transform.localPosition = Vector3.zero;
		atmosphereFromSpace = raGroup.transform.GetComponentInChildren<AtmosphereFromSpace>();
		groundFromSpace = raGroup.transform.GetComponentInChildren<GroundFromSpace>();
		atmosphereFromSpace.mainCamera = MainCamera.transform;
		groundFromSpace.mainCamera = MainCamera.transform;
	}

	public void Update()
	{
		elapsedTime += Time.deltaTime;

		var cameraPosition = MainCamera.transform.position;
		var cameraDistance = Vector3.Distance(transform.position, cameraPosition);
		var surfaceDiameter = _surfaceTransform.localScale.x;
		var worldDiameter = surfaceDiameter * transform.lossyScale.x;
		// A value of 1 means the diameter equals half the view height; diameter 2 at distance 10
		// with a 60 degree view gives about 0.35.
		var planetScreenSize = inverseCameraTangent * worldDiameter / cameraDistance;

		UpdateMesh(planetScreenSize);
		if (HiSurfActive)
		{
			// Camera and light are given once, on the first active frame; distanceValue is the
			// camera distance in planet diameters.
			if (_hiSurface.objCamera == null)
			{
				_hiSurface.objCamera = MainCamera;
				_hiSurface.objLight = Sun;
			}
			_hiSurface.distanceValue = (this.transform.position - cameraPosition).magnitude / worldDiameter;
		}

		if(_hasLightPos || HiSurfActive)
		{
			var lightPos3 = _surfaceTransform.InverseTransformDirection((Sun.position-_surfaceTransform.position).normalized);
			// The sun direction in surface space; the material gets w = 1, the hi surface w = 0.
			var lightPos = new Vector4(lightPos3.x, lightPos3.y, lightPos3.z, 1.0f);
			if (_hasLightPos) _surfaceTransformGameObject.renderer.sharedMaterial.SetVector("_LightPos", lightPos);
			if (HiSurfActive)
			{
				lightPos.w = 0.0f;
				_hiSurface.SetLightDir(lightPos);
			}
		}

		if(_hasSunDirection || HiSurfActive)
		{
			var sunDirection = _surfaceTransform.InverseTransformPoint(Sun.position).normalized;
			// Packs -1..1 into 0..1 with x and y negated; a sun on local +z gives (0.5, 0.5, 1).
			Color sunDirectionColor = new Color (0.5f-0.5f*sunDirection.x, 0.5f-0.5f*sunDirection.y, 0.5f + 0.5f*sunDirection.z);
			_surfaceTransform.renderer.sharedMaterial.SetColor("_SunDirection", sunDirectionColor);
			if (HiSurfActive)
			{
				_hiSurface.SetSunDirection(sunDirectionColor);
			}
		}

		if(RotateSpeed != 0)
		{
			// Wrapped to 0..360, so at 1 degree per second, 400 s gives 40 degrees.
			_surfaceTransform.localRotation = Quaternion.AngleAxis((float)Evrerel.Lib.MathEx.Remainder(RotateSpeed * elapsedTime,
			                                                                            360.0), Vector3.up);
			if (HiSurfActive)
				_hiSurface.transform.localRotation = _surfaceTransform.localRotation;
		}

		if (_hasTexture[2])
		{
			var cloudsOffset = CloudsRotateSpeed * elapsedTime;
			// Keeping the fraction holds the offset in 0..1: speed 1.2 after 2 s gives 2.4, so
			// 0.4, which the hi surface gets as 144 degrees.
			cloudsOffset -= Mathf.Floor(cloudsOffset);
			_surfaceTransform.renderer.sharedMaterial.SetTextureOffset("_CloudsTex",  new Vector2(cloudsOffset, 0));
			if (HiSurfActive)
			{
				_hiSurface.SetAngleRotForLayer(cloudsOffset*360.0f, _cloudsLayerForHiSurface);
			}
		}

		// Placed only while the camera is farther away than the surface diameter.
		if (_atmosphereTransform != null && cameraDistance > 0 && cameraDistance > surfaceDiameter)
		{
			PlaceObjectBeforeCamByTangent(worldDiameter, worldDiameter * 0.2f, cameraPosition, cameraDistance, _atmosphereTransform);
			// Stretching by d and offsetting by 0.5 - 0.5d keeps the texture centred on 0.5; d = 2
			// gives offset -0.5.
			var d = AtmosphereFactor * planetScreenSize;
			_atmosphereTransform.renderer.material.mainTextureScale = new Vector2(1, d);
			_atmosphereTransform.renderer.material.mainTextureOffset = new Vector3(1, 0.5f - 0.5f * d);
		}
		
		if(raGroup != null)
			raGroup.transform.localScale = Vector3.one * surfaceDiameter;

		if (_glow1Transform != null && cameraDistance > 0 && cameraDistance > surfaceDiameter)
		{
			PlaceObjectBeforeCam(surfaceDiameter * 0.925f, surfaceDiameter * 0.4f, cameraPosition, cameraDistance, _glow1Transform);
			PlaceObjectBeforeCam(surfaceDiameter * 0.92f, surfaceDiameter * 0.4f, cameraPosition, cameraDistance, _glow2Transform);

			// The placement just reset the rotation, so this twist doesn't build up; it swings by
			// at most 0.72 degrees.
			var deltaAngle = (Mathf.Sin(elapsedTime) * 0.002f);
			_glow2Transform.rotation *= Quaternion.AngleAxis(360.0f * deltaAngle, Vector3.up);

			// Glow 1's alpha pulses from d to d + 0.2 over a period of 1.2 s; glow 2 stays at d +
			// 0.2.
			var d = Mathf.Clamp(planetScreenSize, 0.5f, 1.0f);
			var glowColor = PlanetColor * 0.9f;
			glowColor.a = d + Mathf.PingPong(elapsedTime / 3.0f, 0.2f);
			_glow1Transform.gameObject.renderer.sharedMaterial.color = glowColor;
			glowColor.a = d + 0.2f;
			_glow2Transform.gameObject.renderer.sharedMaterial.color = glowColor;
		}

		if (HasProtos && protoStorage)
		{
			timeProto += Time.deltaTime;
			// The count comes from Next(1, 3); the next wait is 0.45 plus 0.55 times NextDouble.
			if (timeProto > timeProtoLimit) {
				int k = SolarSystem.rnd.Next (1,3);
				for (int i = 0; i < k; i++)
				{
					Color c = 0.90f*AtmosphereColor + 0.10f*AtmosphereColor;
					protoStorage.ActivateProto(c, protosTransform.transform);
				}
				timeProto = 0;
				timeProtoLimit = ((float)SolarSystem.rnd.NextDouble())*0.55f + 0.45f;
			}
		}
	}
	
	/// <summary>
	/// Fits a flat object to the tangent cone from the camera to a sphere of this radius, moved
	/// shift further toward the camera.
	/// </summary>
	private void PlaceObjectBeforeCam(float radius, float shift, Vector3 cameraPosition, float cameraDistance, Transform transformObject)
	{
		if (cameraDistance <= 0) return;

		var planetPosition = transform.position;
		var cameraVector = (cameraPosition - planetPosition).normalized;
		
		var squaredShiftedRadius = radius * radius;
		// These give the distance from the centre to the plane of tangency, the radius of the
		// tangency circle and the camera's distance to that plane; r = 1 and D = 2 give 0.5, about
		// 0.866 and 1.5.
		var triangleShift = squaredShiftedRadius / cameraDistance;
		var shiftedEllipseMajorRadius = Mathf.Sqrt(squaredShiftedRadius - triangleShift*triangleShift);
		var p1 = cameraDistance - triangleShift;

		// точка p пересечения касательных из камеры к кругу радиуса r смещенного на shift и исходного круга 
		// с центром в центре планеты(центе инверсии). Вычисляется по лемме из доказательства теоремы Паскаля
		// p2 - любая точка на круге, l1 - его радиус
		// p1 - точка, в которой круг пересекает прямую проходящую через центр инверсии и центр круга
		// p = (l2/l1)(p2+p1-p2) + p2 где p2 - центр круга, l1 = r, l2 = расстояние от p2 до цетра инверсии
		// в нашем случае p2 - центр смещенного круга, p1 это (центр инверсии - shift)
		// подставляем в формулу, получаем: 
		var v = shiftedEllipseMajorRadius * (p1 - shift) / p1;
		// v scales the tangency circle by similar triangles to a plane shift nearer the camera;
		// with shift 0.4 that is about 0.635 at 0.9 from the centre.
		var force = cameraVector * (triangleShift + shift);
		// NaN arises when the radius exceeds the camera distance, because the square root gets a
		// negative value; the object is then left as it was.
		if (float.IsNaN(v))
		{
			Debug.LogError("PlaceObjectBeforeCam error (" + (name) + ")");
			return;
		}
		
		transformObject.localScale = new Vector3(v, v, v);
		transformObject.position = planetPosition + force;
		// The 90 degree turn points the object's local y along -force, away from the camera.
		transformObject.rotation =  Quaternion.LookRotation(-force) * Quaternion.AngleAxis(90, Vector3.right);
	}


	/// <summary>
	/// The object goes radius in front of the centre, toward the camera. Its size is half the
	/// distance between the two CircleTangent points, taken as offsets from the centre, scaled by
	/// how much nearer that spot is than their midpoint.
	/// </summary>
	private void PlaceObjectBeforeCamByTangent(float radius, float shift, Vector3 cameraPosition, float cameraDistance, Transform transformObject)
	{
		Vector3 camPos = this.MainCamera.transform.position;
		Vector3 planetPos = this.transform.position;

		Vector3[] tangentPoints = Evrerel.Lib.MathEx.CircleTangent(MainCamera.transform.position, transform.position, radius, radius*radius);
		float scale = (cameraDistance - radius) / cameraDistance;
		Vector3 mainVector = (planetPos - camPos) * scale;
		Vector3 camToA = transform.position + tangentPoints[0] - MainCamera.transform.position;
		Vector3 camToB = transform.position + tangentPoints[1] - MainCamera.transform.position;
		Vector3 newCenter = (camToA + camToB) / 2.0f;
		// Points 2 apart, a target 9 away and a midpoint 10 away give rad 0.9; a planet x scale of
		// 3 makes the local scale 0.3.
		float mul = mainVector.magnitude / newCenter.magnitude;
		float rad = Vector3.Distance (camToA, camToB) / 2 * mul;
		Vector3 scaleOfPlanet = transform.lossyScale;
		// A zero x scale collapses the object rather than dividing by zero.
		if (scaleOfPlanet.x != 0.0f)
			rad /= transform.lossyScale.x; // Компенсация масштаба планеты поэтому масштаб должен быть одинаков по всем осям!
		else
			rad = 0.0f; // Планета лишь прошла то место на экране!

		// Нарвались на нехватку точности!
		if(float.IsNaN(rad))
		{
			Debug.LogError("PlaceObjectBeforeCamByTangent error (" + (name) + ")");
			return;
		}

		transformObject.position = MainCamera.transform.position + mainVector;
		transformObject.rotation =  Quaternion.LookRotation (planetPos - camPos) * Quaternion.AngleAxis(90, Vector3.right);
		transformObject.localScale = new Vector3(rad, rad, rad);
	}
}
