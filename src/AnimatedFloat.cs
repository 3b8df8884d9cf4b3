using System;
using UnityEngine;

public enum Curve
{
	Linear,
	NonLinear
}

/// <summary>
/// A float that moves from one value to another over a duration. OnFinish fires once, inside the
/// Update that reaches the target.
/// </summary>
public class AnimatedFloat
{
	public float target;
	public Action OnFinish;

	float _from;
	float _duration;
	float _time;
	Curve _curve;
	bool _processing;

	public float Current
	{
		get
		{
			if (!_processing)
				return target;
			float t = Mathf.Clamp01(_time / _duration);
			if (_curve == Curve.NonLinear)
				t = t * t * (3f - 2f * t);
			return Mathf.Lerp(_from, target, t);
		}
	}

	public bool Processing
	{
		get { return _processing; }
	}

	public void StartAnimation(float to, float from, Curve curve, float duration)
	{
		target = to;
		_from = from;
		_curve = curve;
		_duration = duration;
		_time = 0;
		_processing = duration > 0;
	}

	public void StopAnimation()
	{
		_processing = false;
	}

	public float Update(float dt)
	{
		if (_processing)
		{
			_time += dt;
			if (_time >= _duration)
			{
				_processing = false;
				if (OnFinish != null)
					OnFinish();
			}
		}
		return Current;
	}
}
