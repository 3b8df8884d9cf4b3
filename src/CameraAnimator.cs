/*
 * Moves the orbit camera from its current state to a target. StartAnimation reads the current
 * frame from CameraManager and SolarSystem into AnimatedValue fields. AnimationStep, called every
 * frame, turns elapsed time into a 0–1 coefficient and interpolates each value, then stops and
 * raises OnStopAnimation. RestartAnimation rebases the start values partway through so the time
 * left covers the rest of the path. Callers read the results through properties such as Alpha,
 * Distance and Rotation, and a _animationStartTime of -1 means nothing is running.
 */
using System;
using UnityEngine;

/// <summary>
/// A mutable struct kept in the animator's fields and changed in place through ref; changing a copy
/// would not touch the animator. Current is the live value, and Start and End are the interpolation
/// bounds.
/// </summary>
public struct AnimatedValue<T>
{
	public T Current;
	public T Start;
	public T End;
	public bool IsLogarithmic;

	public void StartAnimation(T target)
	{
		Start = Current;
		End = target;
	}

	/// <summary>
	/// Sets Start and Current but keeps End, so the animation carries on toward its old target from
	/// the new point.
	/// </summary>
	public void Restart(T target)
	{
		Start = target;
		Current = target;
	}

	public void Restart()
	{
		Start = Current;
	}
	
	public T Target { get { return Current; } set { Current = value; } }
}

/// <summary>
/// Timing record. IsActive is true while Start differs from End, IsUpdated while New is non-zero,
/// and Reset zeroes only Start and End.
/// </summary>
public struct AnimationTimeHermite
{
    public float Start;
    public float End;
    public float New;
    public float StartDT;
    public float Delay;
    public float Tm;
    public float EndTm;
    public float EndDTm;



    public AnimationTimeHermite(float delay, float tm, float endTm, float endDTm)
	{
		Start = End = 0.0f;
		New = 0.0f;
		StartDT = 0.0f;
		Delay = delay;
		Tm = tm;
        EndTm = endTm;
        EndDTm = endDTm;        
	}

    public bool IsActive() {
        return Start != End; 
    }

    public bool IsUpdated() {
        return New != 0.0f; 
    }

	public void Reset()
	{		
		Start = End = 0.0f;
	}
}


public class CameraAnimator {

	
	
	private AnimatedValue<float> _alpha;
	private AnimatedValue<float> _theta;
	private AnimatedValue<float> _distance;
	private AnimatedValue<float> _totalMultiplier;
	private AnimatedValue<Vector3> _aim;
	private AnimatedValue<Vector3> _cameraUp;
	private AnimatedValue<Quaternion> _cameraUpQuaternion;
	private AnimatedValue<Quaternion> _rotation;
	

	private bool _lookAtCenter;

	private float _animationStartTime = -1.0f;
    private float _animationCurrentTime = -1.0f;
	private float _coef;
    private float _progress;
	
	private SolarSystem _ss;

	public delegate void OnStopAnimationDelegate();
	public OnStopAnimationDelegate OnStopAnimation;

	public bool FastRotation;
    public CameraManager CameraManager {get; private set;}
	// Animation time
	public float AnimationTime = 1.0f;

	public CameraAnimator (SolarSystem ss){
		_ss = ss;
		CameraManager = ss.SolarCameraManager;
	}
	
	public void OnDestroy()
	{
		_ss = null;
        CameraManager = null;
	}

	~CameraAnimator(){
			
	}

	public void SetCurrentFrame(){
		Alpha = CameraManager.Alpha;
		Theta = CameraManager.Theta;
		Distance = CameraManager.Distance;
		Aim = _ss.SelectedPlanet.LastPosition;
		Rotation = CameraManager.MainRotation;
		TotalMultiplier = _ss.TotalMultiplier;
		CameraUp = CameraManager.MainUp;
		CameraUpQuaternion = Quaternion.identity;
	}

	public void StartAnimation(float alphaTarget, float thetaTarget, float distanceTarget, Vector3 aimTarget, float totalMultiplierTarget, Vector3 cameraUpTarget, bool lookAtAim, bool fastRotation){		
		
		SetCurrentFrame();

		FastRotation = fastRotation;

		// Before it becomes End, the alpha target goes through Mathfx.FindNearestAngle relative to
		// the current alpha.
		alphaTarget = Mathfx.FindNearestAngle(_alpha.Current, alphaTarget);
		_alpha.StartAnimation(alphaTarget);
		_theta.StartAnimation(thetaTarget);
		_distance.StartAnimation(distanceTarget);
		_distance.IsLogarithmic = true;

		_aim.StartAnimation(aimTarget);

		// This end rotation faces the centre from the target angles with the target up vector; it
		// is only used when lookAtAim is false.
		_rotation.StartAnimation(Quaternion.LookRotation(SolarSystem.LookAtCenter(alphaTarget, thetaTarget), cameraUpTarget));
		_totalMultiplier.StartAnimation(totalMultiplierTarget);

		_cameraUp.StartAnimation(cameraUpTarget);

		// Up is animated as a rotation from identity to the from-to rotation between the current
		// and target up. Each step applies it to _cameraUp.Start, which turns the vector without
		// changing its length.
		_cameraUpQuaternion.StartAnimation(Quaternion.FromToRotation(CameraUp, cameraUpTarget));

		_animationStartTime = Time.time;
		_animationCurrentTime = Time.time;

		_lookAtCenter = lookAtAim;
        _coef = 0.0f;

	}

	public void RestartAnimation(){

		_alpha.Restart(CameraManager.Alpha);
		_theta.Restart(CameraManager.Theta);
		_distance.Restart(CameraManager.Distance);
		_aim.Restart(_ss.SelectedPlanet.LastPosition);
		_rotation.Restart(CameraManager.MainRotation);
		_totalMultiplier.Restart();
		_cameraUpQuaternion.Restart();

		_animationCurrentTime = Time.time;
	}

	public void SetDistanceLn(bool val){
		_distance.IsLogarithmic = val;
	}	

	/// <summary>
	/// Float values follow the smoothstep curve 3c² − 2c³, easing in and out. Logarithmic mode
	/// interpolates in log space, so a distance from 10 to 1000 is 100 at c = 0.5, not 505; Start
	/// and End must be positive there. With fast set, the coefficient is doubled and clamped, so
	/// the value arrives at half time.
	/// </summary>
	void AnimateProp(ref AnimatedValue<float> prop, float coef, bool fast){
        if (fast) coef = Mathf.Clamp01(2.0f * coef);
        if (prop.IsLogarithmic)
        {
            float start = Mathf.Log(prop.Start);
            float end = Mathf.Log(prop.End);
            prop.Current = Mathf.Exp(Mathf.Lerp(start, end, -2.0f * coef * coef * coef + 3.0f * coef * coef));
        }
        else
        {
            prop.Current = Mathf.Lerp(prop.Start, prop.End, -2.0f * coef * coef * coef + 3.0f * coef * coef);
        }
    }
	
	/// <summary>
	/// Vectors and quaternions use the raw coefficient, with no smoothstep.
	/// </summary>
	void AnimateProp(ref AnimatedValue<Vector3> prop, float coef, bool fast){
        if (fast) coef = Mathf.Clamp01(2.0f * coef);
		prop.Current = Vector3.Lerp(prop.Start, prop.End, coef);
	}

	void AnimateProp(ref AnimatedValue<Quaternion> prop, float coef, bool fast){
        if (fast) coef = Mathf.Clamp01(2.0f * coef);
		prop.Current = Quaternion.Slerp(prop.Start, prop.End, coef);
	}

	public void AnimationStep(){
	
		if (_animationStartTime == -1.0f)
			return;
		
		// пересчитываем, сколько осталось до конца анимации в %
		_coef = (Time.time - _animationCurrentTime) / (AnimationTime - (_animationCurrentTime - _animationStartTime));
		_progress = (Time.time - _animationStartTime) / AnimationTime;

		// Once the full time has passed, forcing exactly 1 puts every value on End and makes the
		// equality test below stop the animation.
		if (Time.time - _animationStartTime >= AnimationTime) {
			_coef = 1f;
            _progress = 1f;
        }        

		SetAnimationCoef(_coef);

		if(_coef == 1.0f)
		{
			StopAnimation();
		}

    }

	void SetAnimationCoef(float coef){
		
		AnimateProp(ref _alpha, coef, FastRotation);
		AnimateProp(ref _theta, coef, FastRotation);
		AnimateProp(ref _distance, coef, false);
		AnimateProp(ref _aim, coef, FastRotation);
		AnimateProp(ref _cameraUpQuaternion, coef, false);

		_cameraUp.Current = _cameraUpQuaternion.Current * _cameraUp.Start;
		
		if (!_lookAtCenter)
		{
			AnimateProp(ref _rotation, coef, FastRotation); 
		}
		else
		{
			// In look-at-centre mode the rotation is rebuilt each step from the current angles and
			// up vector, so it keeps facing the centre instead of slerping.
			_rotation.Current = Quaternion.LookRotation(SolarSystem.LookAtCenter(_alpha.Current, _theta.Current), _cameraUp.Current);
		}

		AnimateProp(ref _totalMultiplier, coef, false);
	}

	public bool Pending {get {return _animationStartTime != -1.0f;}}

	public void StopAnimation(){
		_animationStartTime = -1.0f;
		if (OnStopAnimation != null) {
			OnStopAnimation.Invoke ();
		}
	}

	/// <summary>
	/// Only TotalMultiplier jumps to its end value; the other properties keep what the last step
	/// left them.
	/// </summary>
	public void StopAnimationImmediately(){
		_coef = 1.0f;
		_progress = 1.0f;
		AnimateProp(ref _totalMultiplier, _coef, false);
		StopAnimation ();
	}

	public float Alpha
	{
		get { return _alpha.Current; }
		set { _alpha.Current = value; }
	}
	
	public float Theta
	{
		get { return _theta.Current; }
		set { _theta.Current = value; }
	}
	
	public float Distance
	{
		get { return _distance.Current; }
		set { _distance.Current = value; }
	}

	public Vector3 Aim
	{
		get { return _aim.Current; }
		set { _aim.Current = value; }
	}	

	public Quaternion Rotation
	{
		get { return _rotation.Current; }
		set { _rotation.Current = value; }
	}

	public float TotalMultiplier
	{
		get { return _totalMultiplier.Current; }
		set { _totalMultiplier.Current = value; }
	}
	
	public Vector3 CameraUp
	{
		get { return _cameraUp.Current; }
		set { _cameraUp.Current = value; }
	}

	public Quaternion CameraUpQuaternion
	{
		get { return _cameraUpQuaternion.Current; }
		set { _cameraUpQuaternion.Current = value; }
	}

	public float Progress
	{
		get { return _progress; }
	}

	public bool LookAtCenter {get {return _lookAtCenter;}}

}
