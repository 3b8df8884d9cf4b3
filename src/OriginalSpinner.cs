/*
 * A vertically spinning wheel drawn as a textured quad whose texture offset scrolls with
 * _sliderPos, which wraps every repeat_height pixels. Drags, flings and wheel turns set a speed or
 * give a direct pixel delta. Update turns the speed into Spin calls, and Spin converts each delta
 * into a change of the valueProvider's value through _sliderScale. When UpdateValue returns true,
 * part of the movement is held as a fictive displacement that springs back after release.
 * LateUpdate writes the texture offset every frame, and UpdateSliderBlur shifts the horizontal
 * offset to a blur column at high speed.
 */
using System;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.Lib;

public class OriginalSpinner : SpriteBase
{
	public delegate void OnSpinnerDelegate();

	public OnSpinnerDelegate OnChanged = null;
	
	public IValueProvider valueProvider = null;
	public int uv_blur_levels = 0;
	/// <summary>
	/// Wrap period of _sliderPos, in pixels.
	/// </summary>
	public float repeat_height = 80f;
	public float back_uv_left = 0;
	public float back_uv_top = 0;
	public float back_uv_width = 48;
	public float back_uv_height = 640;
	public float SpinnerPixelScale = 1f;
	public float offset_x = 0;
	public float offset_y = 0;
	public float texWidth = 0;
	public float texHeight = 0;

	private float _touchSliderSpeed = 0f;
	private float _touchSliderSpeedMem = 0f;
	private bool _isPaused = false;
	private float _sliderSpeed = 0f;
	private float _sliderSpeedMem = 0f;
	/// <summary>
	/// Pixels per unit of provider value; the get methods divide by it, so while it is 0 they
	/// return infinity or NaN.
	/// </summary>
	private float _sliderScale = 0;
	private float _sliderPos = 0f;
	/// <summary>
	/// Held-back displacement that the fictive spring-back works off.
	/// </summary>
	private float _fictiveSliderPosDelta = 0;
	private float _fictiveSliderSpeed = 0;
	private bool _isFictiveScrollAnimationOn = false;
	private bool _isMouseDown = false;

	/// <summary>
	/// UpdateSliderBlur finds the first threshold the speed is below, and its index picks one of
	/// five displacements, the fifth being for speeds above every threshold.
	/// </summary>
	private int[] _blurSpeeds = new int[] { -400, -100, 100, 400 };
	private int[] _blurDisplacement = new int[] { -4, -3, 0, -1, -2 };

	private Vector3[] vertices = new Vector3[4] ; 
	/// <summary>
	/// Two triangles over corners 0 bottom-left, 1 bottom-right, 2 top-left, 3 top-right.
	/// </summary>
	private int[] triIndices = new int[] {0, 1, 2, 3, 2, 1};
	private Vector2[] UVs = new Vector2[4];
	private Vector2[] UV2s = new Vector2[4];

	/// <summary>
	/// Saves both speeds and zeroes them; Resume restores them only while paused, so a second
	/// Resume does nothing.
	/// </summary>
	public void Pause() {
		_touchSliderSpeedMem = _touchSliderSpeed;
		_touchSliderSpeed = 0;
		_sliderSpeedMem = SliderSpeed;
		SliderSpeed = 0;
		_isPaused = true;
	}
	
	public void Resume() {
		if (_isPaused) {
			_touchSliderSpeed = _touchSliderSpeedMem;
			SliderSpeed = _sliderSpeedMem;
		}
		_isPaused = false;
	}

	/// <summary>
	/// Clears the saved speeds before resuming, so the wheel ends unpaused and at rest.
	/// </summary>
	public void Stop() {
		_touchSliderSpeedMem = 0;
		_sliderSpeedMem = 0;
		Resume();
	}

	void Start() {
		UpdateSliderBlur();
	}
	
	public double getTouchJDPerSec() {
		return Mathf.Max(_touchSliderSpeed, Mathf.Abs(SliderSpeed)) / _sliderScale;
	}
	
	public double getJDPerSec() {
		return SliderSpeed / _sliderScale;
	}

	/// <summary>
	/// Pixel speed is scale times value units per second: scale 100 and 0.5 give 50. The clamped
	/// result also becomes the saved speed, and the saved touch speed is dropped.
	/// </summary>
	public void setJDPerSec(double jdPerSec, float sliderScale) {
		_sliderScale = sliderScale;
		SliderSpeed = (float)(sliderScale * jdPerSec);
		_sliderSpeedMem = SliderSpeed;
		_touchSliderSpeedMem = 0;
	}

	/// <summary>
	/// A real spin moves the value against the delta: delta 20 at scale 100 subtracts 0.2. A
	/// fictive spin passes the current value back unchanged and only moves the wheel.
	/// </summary>
	public void Spin(float delta, bool fictive) {
		bool valueChanged = false;
		if (valueProvider != null) {
			double newValue = valueProvider.GetValue();
			if ( ! fictive ) {
				newValue -= delta / _sliderScale;
			}
			valueChanged = valueProvider.UpdateValue(newValue);
		}
		if (valueChanged) {
			_touchSliderSpeed = 0;
			// The more displacement has built up, the less a real spin moves the wheel. With
			// repeat_height 80 and 40 accumulated, the multiplier is 0.375 and a real spin keeps
			// 0.625 of its delta. Each held-back real spin also decays the speed by 10%.
			float deltaMultiplier = Mathf.Clamp01(3.0f / 4.0f * Mathf.Abs(_fictiveSliderPosDelta) / repeat_height);
			if ( ! fictive ) {
				deltaMultiplier = 1 - deltaMultiplier;
				SliderSpeed *= 0.9f;
			}
			delta *= deltaMultiplier;
			// Fictive spins run at -3 times the displacement, so their delta shrinks it: with 40
			// held, speed is -120, and at 60 frames per second about -0.75 of each -2 step is
			// added.
			_fictiveSliderPosDelta += delta;
		} else {
			// A value the provider takes freely drops any accumulated displacement.
			_fictiveSliderPosDelta = 0f;
		}
		// Below half a pixel the spring-back stops.
		if (Math.Abs(_fictiveSliderPosDelta) < 0.5) {
			_fictiveSliderSpeed = 0;
			_isFictiveScrollAnimationOn = false;
		}

		// A tiny real step while a speed is set becomes a minimum step of repeat_height / 50 per
		// second in its sign (1.6 with 80), and a zero step counts as negative. This only moves
		// the picture, because the value was updated above.
		if (Mathf.Abs(delta) < 0.1f && !fictive && SliderSpeed != 0) {
			delta = (delta > 0f ? 1f : -1f) * repeat_height * Time.deltaTime / 50f;
		}

		_sliderPos += delta;
		// Wrapped by MathEx.Remainder to the repeat_height period.
		_sliderPos = (float)MathEx.Remainder(_sliderPos, repeat_height);
	}

	public void Update() {
		//Main spin
		if (SliderSpeed != 0) {
			// A set speed takes priority; the spring-back runs only once the speed is zero.
			Spin(SliderSpeed * Time.deltaTime, false);
		} else if (_isFictiveScrollAnimationOn) {
			Spin(_fictiveSliderSpeed * Time.deltaTime, true);
		}

		UpdateSliderPos(true);
		UpdateSliderBlur();
	}
	
	public void UpdateSliderPos(bool updateValue) {
		// At rest and untouched, the position snaps down to a whole pixel; with updateValue false
		// nothing happens.
		if (updateValue && SliderSpeed == 0 && ! _isFictiveScrollAnimationOn && !_isMouseDown) {
			_sliderPos = Mathf.Floor(_sliderPos);
		}
	}
	
	private void UpdateSliderBlur() {
		float xBlur = 0;
		if (uv_blur_levels > 0) {
			int i;
			for (i = 0; i < _blurSpeeds.Length; i++) {
				if (SliderSpeed < _blurSpeeds[i]) break;
			}
			// Speed -500 stops at index 0 for -4 columns of uv_width. Speed 200 passes -400, -100
			// and 100 and stops at index 3 for -1, and speeds above 400 end at index 4 for -2.
			xBlur = _blurDisplacement[i] * uv_width;
		}
		// Texture units: pixels times SpinnerPixelScale over the scaled texture width that
		// GenerateMesh stores.
		offset_x = (uv_left + xBlur) * SpinnerPixelScale / texWidth;
	}
	
	public override void OnBegin(Vector2 pos) {
		_isMouseDown = true;
		_touchSliderSpeed = 0;
		if (OnChanged != null) {
			OnChanged();
		}
		_isFictiveScrollAnimationOn = false;
	}
	
	public override void OnEnd() {
		_isMouseDown = false;
		_touchSliderSpeed = 0;
		// On release, held displacement starts the spring-back at three times its size per second
		// in the opposite direction: 40 gives -120.
		if (_fictiveSliderPosDelta != 0) {
			_isFictiveScrollAnimationOn = true;
			_fictiveSliderSpeed = -_fictiveSliderPosDelta * 3;
		}
		UpdateSliderBlur();
	}
	
	public override void OnMove(Vector2 pos, Vector2 deltaPos) {
		if (!_isMouseDown) {
			return;
		}
		SliderSpeed = 0;
		// Dragging stops any running speed and spins by the finger's vertical movement divided by
		// SpinnerPixelScale.
		Spin(deltaPos.y / SpinnerPixelScale, false);
		UpdateSliderBlur();
	}
	
	public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime) {
		deltaPos.y = deltaPos.y / SpinnerPixelScale;
		if (_fictiveSliderPosDelta != 0) {
			_isFictiveScrollAnimationOn = true;
			_fictiveSliderSpeed = -_fictiveSliderPosDelta * 3;
		} else {
			// The fling speed is half the finger speed: 30 pixels over 0.05 s gives 300 per
			// second.
			SliderSpeed = deltaPos.y / 2.0f / deltaTime;
		}
		return;
	}
	
	public override void OnWheel(float deltaY) {
		if (OnChanged != null) OnChanged();
		deltaY = deltaY / SpinnerPixelScale;
		if (_fictiveSliderPosDelta != 0) {
			_isFictiveScrollAnimationOn = true;
			_fictiveSliderSpeed = -_fictiveSliderPosDelta * 3;
		} else {
			// A turn against the current direction first stops the wheel. The speed then takes the
			// turn's sign and the larger of half the turn per frame time and the current
			// magnitude, so repeated turns in one direction never slow it.
			if (deltaY * SliderSpeed < 0) {
				SliderSpeed = 0;
			}
			SliderSpeed = Mathf.Sign(deltaY) * Mathf.Max(Mathf.Abs(deltaY / 2f / Time.deltaTime), Mathf.Abs(SliderSpeed));
		}
	}
	
	public void TurnNowMode(bool on) {
		if (on) {
			// One value unit per 86400 seconds, negative: with scale 100 that is about -0.00116
			// pixels per second; passing false changes nothing.
			SliderSpeed = -_sliderScale / (24 * 60 * 60);
			_touchSliderSpeed = 0;
		}
	}

	private void UpdateSpeeds() {
		// Every SliderSpeed assignment runs this, so it needs valueProvider set. A GetMaxSpeed
		// result of -1 means no limit; otherwise both speeds are clamped to plus or minus max
		// speed times scale, so 2 with scale 100 gives ±200.
		if (valueProvider.GetMaxSpeed() != -1) {
			float speedLimit = Mathf.Abs(valueProvider.GetMaxSpeed() * _sliderScale);
			_sliderSpeed = Mathf.Clamp(_sliderSpeed, -speedLimit, speedLimit);
			_touchSliderSpeed = Mathf.Clamp(_touchSliderSpeed, -speedLimit, speedLimit);
		}
		UpdateSliderBlur();
	}

	public float SliderSpeed {
		get {
			return _sliderSpeed;
		}
		set {
			_sliderSpeed = value;
			UpdateSpeeds();
		}
	}
	
	public void UpdateSliderScale(float sliderScaleValue) {
		float oldScale = _sliderScale;
		_sliderScale = sliderScaleValue;
		// Keeps value units per second unchanged; with no old scale there is nothing to keep.
		if (oldScale != 0) SliderSpeed *= _sliderScale / oldScale;
	}
	
	
	public override void UpdateMesh() {
		GenerateMesh();
	}
	

	/// <summary>
	/// Fills the corner UVs of a pixel rectangle in a ww × hh texture, in vertex order. V is
	/// flipped because pixel rows count from the top: top 0 with height 80 and hh 640 gives v from
	/// 0.875 to 1.
	/// </summary>
	private static void FillUV(Vector2[] uvs, float uv_left, float uv_top, float uv_width, float uv_height, float ww, float hh) {
		uvs[0] = new Vector2((uv_left + 0) / ww, (hh - uv_height - uv_top) / hh);
		uvs[1] = new Vector2((uv_left + uv_width) / ww, (hh - uv_height - uv_top) / hh);
		uvs[2] = new Vector2((uv_left + 0) / ww, (hh - uv_top) / hh);
		uvs[3] = new Vector2((uv_left + uv_width) / ww, (hh - uv_top) / hh);
	}
	
	
	public void LateUpdate() {
		// Only the texture offset moves each frame; the mesh UVs stay as GenerateMesh built them.
		float yOffset = (float)MathEx.Remainder(WholePixel(_sliderPos), repeat_height);
		offset_y = (uv_top - yOffset) * SpinnerPixelScale / texHeight;
		renderer.material.SetTextureOffset("_MainTex", new Vector2(offset_x, offset_y));
	}

	/// <summary>
	/// Rebuilds a quad of the control's size centred on the origin, with the wheel strip in uv and
	/// the background rectangle in uv2. With no main texture or a zero scaled size it returns early
	/// and leaves the mesh cleared. The texWidth and texHeight set here are the divisors that
	/// UpdateSliderBlur and LateUpdate use.
	/// </summary>
	public void GenerateMesh() { 
		Mesh mesh = meshFilter.mesh;
		mesh.Clear();
		
		Texture tex = meshRenderer.sharedMaterial.mainTexture;
		if ( ! tex ) {
			Debug.Log("spinner:"+gameObject.name+" no _MainTex_ texture");
			return;
		}
		// Repeat wrapping lets offsets past one texture length wrap around.
		tex.wrapMode = TextureWrapMode.Repeat;
		
		float yPos = (float)MathEx.Remainder(_sliderPos, repeat_height);
		
		Vector2 scaledSize = ScaledUVSize();
		
		texWidth = scaledSize.x;
		texHeight = scaledSize.y;
		
		if (texWidth == 0 || texHeight == 0) {
			Debug.Log("spinner:"+gameObject.name+" zero size texture");
			return;
		}
		
		float x = 0.5f * size.x;
		float y = 0.5f * size.y;
		
		// The strip starts at u 0 because uv_left is applied through offset_x.
		FillUV(UVs, 0, (uv_top + yPos)*SpinnerPixelScale, uv_width*SpinnerPixelScale,   uv_height*SpinnerPixelScale, texWidth, texHeight);
		FillUV(UV2s, back_uv_left*SpinnerPixelScale, back_uv_top*SpinnerPixelScale, back_uv_width*SpinnerPixelScale, back_uv_height*SpinnerPixelScale, texWidth, texHeight);
		
		vertices[0] = new Vector3(-x, -y, 0);
		vertices[1] = new Vector3( x, -y, 0);
		vertices[2] = new Vector3(-x,  y, 0);
		vertices[3] = new Vector3( x,  y, 0);

		mesh.vertices = vertices;
		mesh.uv = UVs;
		mesh.uv2 = UV2s;
		mesh.triangles = triIndices;
		
		UpdateColors();
		mesh.RecalculateBounds();
		
	}
}
