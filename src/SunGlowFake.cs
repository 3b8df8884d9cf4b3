/*
 * Fakes a glow around the sun or the selected star with two prefab instances loaded from
 * Resources, used only when FeaturesAvailability.UseHighPerformanceStars is false. Each frame,
 * Update shows or hides the glow by the star's renderer visibility, places both quads between the
 * star and the camera sized to its outline, and colors them from the star's color and screen size.
 * In anaglyph mode UpdateObject adds a right-eye copy of each quad with its own material, switches
 * to "_L" and "_R" shader variants, and uses layers 20 and 21; in other modes it removes the
 * copies. It switches only when called, since nothing here listens for display mode changes.
 */
using UnityEngine;
using Evrerel.SolarWalk;

public class SunGlowFake : MonoBehaviour {
	GameObject glow1Object = null;
	GameObject glow2Object = null;
	
	GameObject glow1ObjectR = null;
	GameObject glow2ObjectR = null;

	Shader glowShader;

	SolarSystem ss;

	void PlaceObjectBeforeCamera (Transform objectTransform, float radius, float shift, 
		Vector3 cameraPosition, float cameraDistance, Vector3 targetPosition) 
	{
		// A non-positive distance leaves the transform untouched.
		if (cameraDistance <= 0) {
			return;
		}
		
		// x is how far the tangent circle seen from the camera lies from the star's center, and y
		// is its radius; moving toward the camera by shift scales it by similar triangles. With
		// radius 1, distance 2 and shift 0.4: x is 0.5, y is 0.866, d1 is 1.5, and scale is about
		// 0.635, placed 0.9 from the center. The camera must be outside the sphere, or the square
		// root gets a negative argument.
		float r2 = radius * radius;
		float x = r2 / cameraDistance;
		float y = Mathf.Sqrt(r2 - x * x);
		float d1 = cameraDistance - x;
		float scale = y * (d1 - shift) / d1;
		Vector3 delta = (cameraPosition - targetPosition).normalized * (x + shift);
		
		objectTransform.localScale = new Vector3 (scale, scale, scale);
		objectTransform.position = targetPosition + delta;

		// The 90° turn about X points the prefab's local Y axis along the line from the camera to
		// the star.
		objectTransform.rotation = Quaternion.LookRotation(-delta) * Quaternion.AngleAxis(90f, Vector3.right);
	}

	void Awake() {
		// Once disabled here, the component gets no Start or Update calls until it is enabled
		// again.
		if (FeaturesAvailability.UseHighPerformanceStars) 
		{
			enabled = false;
			return;
		}
	}
	
	void Start() {
		ss = (SolarSystem) FindObjectOfType(typeof(SolarSystem));
		UpdateObject();
	}
	
	void OnEnable() {
		// The first OnEnable comes before Start, while ss is still null; later ones rebuild the
		// objects that OnDisable destroyed.
		if (ss != null)
		{
			UpdateObject();
		}
	}
	
	void OnDisable() {
		if (glow1Object != null) {
			glow1Object.SetActive(false);
			Destroy(glow1Object);
			glow1Object = null;
		}
		if (glow2Object != null) {
			glow2Object.SetActive(false);
			Destroy(glow2Object);
			glow2Object = null;
		}
		
		if (glow1ObjectR != null) {
			glow1ObjectR.SetActive(false);
			Destroy(glow1ObjectR);
			glow1ObjectR = null;
		}
		if (glow2ObjectR != null) {
			glow2ObjectR.SetActive(false);
			Destroy(glow2ObjectR);
			glow2ObjectR = null;
		}
	}

	public void UpdateObject() {
		// The base pair is created even when ss is null; only the mode switch below needs a
		// SolarSystem.
		if (glow1Object == null) {
			glow1Object = Instantiate (Resources.Load ("_FakeGlow/FakeGlow1")) as GameObject;
			glow2Object = Instantiate (Resources.Load ("_FakeGlow/FakeGlow2")) as GameObject;
			glow1Object.renderer.sharedMaterial.shader = Shader.Find("SunGlow");
			glow2Object.renderer.sharedMaterial.shader = Shader.Find("SunGlow");
		}
		
		if (ss == null) {
			return;
		}

		if (States.displayMode == States.DisplayMode.Anaglyph) {
			if (glow1ObjectR != null) {
				return;
			}
			
			// The original shader is remembered so the other branch can restore it; the copies get
			// new Material instances so their "_R" shaders do not change the left materials.
			glowShader = glow1Object.renderer.sharedMaterial.shader;
			
			glow1ObjectR = Instantiate (glow1Object) as GameObject;
			glow2ObjectR = Instantiate (glow2Object) as GameObject;
			glow1ObjectR.renderer.sharedMaterial = new Material(glow1Object.renderer.sharedMaterial);
			glow2ObjectR.renderer.sharedMaterial = new Material(glow2Object.renderer.sharedMaterial);
			
			glow1ObjectR.SetActive(glow1Object.activeSelf);
			// Update toggles all four objects by glow1Object's state, so the copies start in that
			// same state.
			glow2ObjectR.SetActive(glow1Object.activeSelf);

			glow1Object.renderer.sharedMaterial.shader = Shader.Find (glowShader.name + "_L");
			glow2Object.renderer.sharedMaterial.shader = Shader.Find (glowShader.name + "_L");
			glow1ObjectR.renderer.sharedMaterial.shader = Shader.Find (glowShader.name + "_R");
			glow2ObjectR.renderer.sharedMaterial.shader = Shader.Find (glowShader.name + "_R");
			
			glow1Object.layer = 20;
			glow2Object.layer = 20;
			glow1ObjectR.layer = 21;
			glow2ObjectR.layer = 21;

			glow1ObjectR.transform.position = glow1Object.transform.position;
			glow1ObjectR.transform.rotation = glow1Object.transform.rotation;
			glow2ObjectR.transform.position = glow2Object.transform.position;
			glow2ObjectR.transform.rotation = glow2Object.transform.rotation;
		} else {
			if (glow1ObjectR == null) {
				return;
			}
			
			glow1ObjectR.SetActive(false);
			glow2ObjectR.SetActive(false);
			
			Destroy(glow1ObjectR);
			glow1ObjectR = null;
			
			Destroy(glow2ObjectR);
			glow2ObjectR = null;
			
			glow1Object.renderer.sharedMaterial.shader = glowShader;
			glow2Object.renderer.sharedMaterial.shader = glowShader;
			
			glow1Object.layer = 0;
			glow2Object.layer = 0;
		}
	}

	void Update() {
		// Relies on Start having found a SolarSystem; the sun wins when both it and a selected
		// star are visible.
		bool sunBecameVisible = ss.sun.SurfaceTransform.renderer.isVisible;
		bool planetBecameVisible = ss.SelectedPlanet.IsStar && ss.SelectedPlanet.SurfaceTransform.gameObject.renderer.isVisible;
		
		if (!sunBecameVisible && !planetBecameVisible) {
			if (glow1Object.activeSelf) {
				glow1Object.SetActive(false);
				glow2Object.SetActive(false);
				if (glow1ObjectR) {
					glow1ObjectR.SetActive(false);
					glow2ObjectR.SetActive(false);
				}
			}
			return;
		}
		
		if (!glow1Object.activeSelf) {
			glow1Object.SetActive(true);
			glow2Object.SetActive(true);
			if (glow1ObjectR) {
				glow1ObjectR.SetActive(true);
				glow2ObjectR.SetActive(true);
			}
		}
		
		Planet star = sunBecameVisible ? ss.sun : ss.SelectedPlanet;
		
		Vector3 targetPosition = star.LastPosition;
		float r = star.Radius;
		
		Transform t1 = glow1Object.transform;
		Transform t2 = glow2Object.transform;
		
		Material m1 = glow1Object.renderer.sharedMaterial;
		Material m2 = glow2Object.renderer.sharedMaterial;

		// This swings glow2's rotation by at most ±0.72° around the first layer.
		float offset = Mathf.Sin(Time.time) * 0.002f;
		// A screen size of 1.5 clamps to 0.8, so glow2 gets alpha 1.0 and glow1 pulses between 0.8
		// and 1.0, with PingPong going up and back over 1.2 seconds.
		float psAlpha = Mathf.Clamp(star.PlanetScreenSize, 0f, 0.8f);

		Color targetMain = star.TargetColor * 0.9f;
		targetMain.a = psAlpha + Mathf.PingPong (Time.time / 3f, 0.2f);
		m1.color = targetMain;
		targetMain.a = psAlpha + 0.2f;
		m2.color = targetMain;

		if (glow1ObjectR != null) {
			Vector3 cameraPosition = ss.SolarCameraManager.LeftAnaglyphMainCamera.transform.position;
			Vector3 delta = cameraPosition - targetPosition;
			float cameraDistance = delta.magnitude;

			PlaceObjectBeforeCamera(t1, r * 0.915f, r * 0.4f, cameraPosition, cameraDistance, targetPosition);
			PlaceObjectBeforeCamera(t2, r * 0.91f, r * 0.4f, cameraPosition, cameraDistance, targetPosition);
			t1.rotation = Quaternion.LookRotation(targetPosition - cameraPosition, 
				ss.SolarCameraManager.LeftAnaglyphMainCamera.transform.up) * Quaternion.AngleAxis(90f, Vector3.right);
			t2.rotation = t1.rotation * Quaternion.AngleAxis(offset * 360f, Vector3.up);
			
			
			cameraPosition = ss.SolarCameraManager.RightAnaglyphMainCamera.transform.position;
			delta = cameraPosition - targetPosition;
			cameraDistance = delta.magnitude;
			
			PlaceObjectBeforeCamera(glow1ObjectR.transform, r * 0.915f, r * 0.4f, cameraPosition, cameraDistance, targetPosition);
			PlaceObjectBeforeCamera(glow2ObjectR.transform, r * 0.91f, r * 0.4f, cameraPosition, cameraDistance, targetPosition);
			glow1ObjectR.transform.rotation = Quaternion.LookRotation(targetPosition - cameraPosition, 
				ss.SolarCameraManager.RightAnaglyphMainCamera.transform.up) * Quaternion.AngleAxis(90f, Vector3.right);
			glow2ObjectR.transform.rotation = glow1ObjectR.transform.rotation * Quaternion.AngleAxis(offset * 360f, Vector3.up);
			glow1ObjectR.transform.position = t1.position;
			glow2ObjectR.transform.position = t2.position;
			// The right-eye copies take their colors from the left materials, so both eyes show
			// the same color and alpha.
			glow1ObjectR.renderer.sharedMaterial.color = m1.color;
			glow2ObjectR.renderer.sharedMaterial.color = m2.color;
		} else {
			Vector3 cameraPosition = ss.SolarCameraManager.MainCameraTransform.position;
			Vector3 delta = cameraPosition - targetPosition;
			float cameraDistance = delta.magnitude;
			
			PlaceObjectBeforeCamera(t1, r * 0.915f, r * 0.4f, cameraPosition, cameraDistance, targetPosition);
			PlaceObjectBeforeCamera(t2, r * 0.91f, r * 0.4f, cameraPosition, cameraDistance, targetPosition);
			t1.rotation = Quaternion.LookRotation(targetPosition - cameraPosition, 
				ss.SolarCameraManager.MainCamera.transform.up) * Quaternion.AngleAxis(90f, Vector3.right);
			t2.rotation = t1.rotation * Quaternion.AngleAxis(offset * 360f, Vector3.up);
		}
	}
	
	public void OnDestroy()
	{
		ss = null;
	}
	
	~SunGlowFake() 
	{
	}
}
