/*
 * A horizontal slider whose child button sits along a ruler at a progress value between 0 and 1.
 * Progress can be set outright, which moves the button at once, or as a target that Update
 * approaches at speed units per second. Touch input arrives as OnBegin, OnMove and OnEnd. Dragging
 * sets progress to the point under the finger, while a press released without movement only sets a
 * target, so Update carries the button there. OnUserAction fires at the start of every touch.
 */
using System;
using Evrerel;
using Evrerel.Interface;
using UnityEngine;
using Evrerel.Lib;


public class MovieSlider : Control
{
	public delegate void OnUserActionDelegate(MovieSlider slider);
	public OnUserActionDelegate OnUserAction = null;

	//----------------------------------
	// Public
	//----------------------------------

	public float RulerInset = 32;
	/// <summary>
	/// Progress units per second that Update moves toward the target. Zero or below makes Update
	/// copy the target in one frame; otherwise the step passed to MathEx.go_to is speed times the
	/// frame time.
	/// </summary>
	public float speed = 0;
	// real camera used to render all the interface
	public Camera interfaceCamera = null;

	/// <summary>
	/// Leaves the button where it is until Update moves it.
	/// </summary>
	public void SetTargetProgress(float progress) {
		_targetProgress = progress;
	}
	
	public float Progress {
		get {
			return _progress;
		}
		
		set {
			// Both values are set, so Update sees no gap and no animation follows.
			_progress = _targetProgress = Mathf.Clamp01(value);
			UpdatePosition();
		}
	}


	//----------------------------------
	// Implementation
	//----------------------------------

	// managable button
	Transform _buttonTransform = null;
	Button _buttonScript = null;

	/// <summary>
	/// Button x runs from -_rulerWidth at progress 0 to +_rulerWidth at progress 1.
	/// </summary>
	float _rulerWidth;

	// position: 0 - 1

	float _progress;
	float _targetProgress;

	/// <summary>
	/// Screen point where the touch began; _moved records whether OnMove ran since then.
	/// </summary>
	Vector3 _clickPos;
	bool _moved;


	
	public override void Awake () {
		// find associated button

		base.Awake();
		
		_buttonTransform = transform.Find("MovieSliderButton");
		_buttonScript = _buttonTransform.GetComponent<Button>();
			
		// make the button relative to the panel, so that the scaling of the panel does not play a role
		_buttonTransform.transform.localPosition = new Vector3(0, _buttonTransform.transform.localPosition.y, _buttonTransform.transform.localPosition.z);

		// Collider half-width less the inset: extents.x 200 and inset 32 give 168.
		_rulerWidth = (this.collider.bounds.extents.x - RulerInset);
		
		UpdatePosition();
	}
	
	void UpdatePosition() {
		Vector3 p = _buttonTransform.transform.localPosition;
		// Progress 0.25 with width 168 puts the button at x -84.
		p.x = Mathf.Lerp(-_rulerWidth, _rulerWidth, _progress);
		_buttonTransform.transform.localPosition = p;
	}

	void Update () {
		if (_targetProgress == _progress) {
			return;
		}
		if (speed <= 0) {
			_progress = _targetProgress;
		} else {
			MathEx.go_to(ref _progress, _targetProgress, speed * Time.deltaTime);
		}
		UpdatePosition();
	}

	/// <summary>
	/// Casts a ray from the interface camera onto this collider and maps the hit's x offset from
	/// the centre into 0..1, returning -1 on a miss. A hit 84 right of centre with width 168 gives
	/// (84 + 168) / 336 = 0.75.
	/// </summary>
	float ProgressAtHitPoint(Vector2 pos) {
		Ray r = interfaceCamera.ScreenPointToRay(new Vector3(pos.x, pos.y, 0));
		RaycastHit hitInfo=new RaycastHit();
		if (this.collider.Raycast(r, out hitInfo, 1E+10f)) {
			Vector3 s = hitInfo.point;
			return Mathf.Clamp01((s.x - transform.position.x + _rulerWidth) / (_rulerWidth * 2));
		} else {
			return -1;
		}
	}
	
	public override void OnBegin(Vector2 pos) {
		_clickPos = pos;
		// propagate action to child button
		_buttonScript.OnBegin(pos);
		if (OnUserAction != null) {
			OnUserAction(this);
		}
	}
	
	public override void OnMove(Vector2 pos, Vector2 deltaPos) {
		_moved = true;
		float p = ProgressAtHitPoint(pos);
		// A drag off the collider keeps the button where it was.
		if (p != -1) {
			_progress = _targetProgress = p;
			UpdatePosition();
		}
	}

	public override void OnEnd() {
		_buttonScript.OnEnd();
		// With no movement the touch counts as a tap, so its start point becomes a target rather
		// than an immediate position.
		if (!_moved) {
			// this is actually the final click
			float p = ProgressAtHitPoint(_clickPos);
			if (p != -1) {
				SetTargetProgress(p);
			}
		}
		// Reset so the next touch starts as a tap again.
		_moved = false;
	}

}
