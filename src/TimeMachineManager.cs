using System;
using UnityEngine;

/// <summary>
/// The simulation's clock: the Julian date shown, the requested speed in days per second, and the
/// date limits of the current selection. In "now" mode the date follows real time.
/// </summary>
public static class TimeMachineManager
{
	static double _jd = RealJD;
	static double _jdPerSec;
	static double _minJD = double.MinValue;
	static double _maxJD = double.MaxValue;
	static bool _now = true;
	static bool _paused;

	/// <summary>
	/// The Julian date of the system clock (UTC); JD 2440587.5 is 1970-01-01 00:00.
	/// </summary>
	public static double RealJD
	{
		get { return 2440587.5 + (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalDays; }
	}

	public static double JD
	{
		get { return _jd; }
		set { _jd = Math.Min(Math.Max(value, _minJD), _maxJD); }
	}

	public static bool Now
	{
		get { return _now; }
		set
		{
			_now = value;
			if (value)
			{
				_jdPerSec = 1.0 / 86400;
				JDMode = 0;
				JD = RealJD;
			}
		}
	}

	/// <summary>
	/// Speed cap of the selection in days per second; negative means no cap.
	/// </summary>
	public static float MaxJDPerSec { get; set; }

	/// <summary>
	/// The requested speed, capped; 0 while paused or stopped.
	/// </summary>
	public static double JDPerSec
	{
		get
		{
			if (_paused)
				return 0;
			if (MaxJDPerSec >= 0 && Math.Abs(_jdPerSec) > MaxJDPerSec)
				return Math.Sign(_jdPerSec) * MaxJDPerSec;
			return _jdPerSec;
		}
	}

	/// <summary>
	/// The speed while the user drags the time control.
	/// </summary>
	public static double TouchJDPerSec { get; set; }

	/// <summary>
	/// The time control's speed step, saved and restored with the speed.
	/// </summary>
	public static int JDMode { get; private set; }

	public static float SliderSpeed { get; set; }

	public static void SetJDSpeedAndMode(double jdPerSec, int mode)
	{
		_jdPerSec = jdPerSec;
		JDMode = mode;
	}

	public static void SetDateLimits(double minJD, double maxJD)
	{
		_minJD = minJD;
		_maxJD = maxJD;
		JD = _jd;
	}

	public static void Pause()
	{
		_paused = true;
	}

	public static void Resume()
	{
		_paused = false;
	}

	/// <summary>
	/// Moves the date on by one frame: to real time in "now" mode, else by the speed, within the limits.
	/// </summary>
	public static void Update(float deltaTime)
	{
		if (_paused)
			return;
		if (_now)
			JD = RealJD;
		else
			JD = _jd + (JDPerSec + TouchJDPerSec) * deltaTime;
	}
}
