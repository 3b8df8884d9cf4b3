using System;
using UnityEngine;
using Evrerel.SolarWalk;

/// <summary>
/// The simulation's clock: the Julian date shown and the date limits of the current selection.
/// The time wheel (TimeManager's spinner) runs it: each frame it turns the date on by its speed,
/// and "now" mode turns it at one day a day from the real date.
/// </summary>
public static class TimeMachineManager
{
	static double _jd = RealJD;
	static double _minJD = double.MinValue;
	static double _maxJD = double.MaxValue;

	/// <summary>
	/// The time controls, whose wheel sets the speed; TimeManager.Init hands them over.
	/// </summary>
	public static TimeManager Manager;

	static OriginalSpinner Spinner
	{
		get { return Manager == null ? null : Manager.timeSpinner; }
	}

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

	/// <summary>
	/// Setting it true jumps to the real date and turns the wheel at one day a day.
	/// </summary>
	public static bool Now
	{
		get { return States.isNow; }
		set
		{
			States.isNow = value;
			if (value)
			{
				JD = RealJD;
				if (Spinner != null)
					Spinner.TurnNowMode(true);
			}
		}
	}

	/// <summary>
	/// Speed cap of the selection in days per second; -1 means no cap.
	/// </summary>
	public static float MaxJDPerSec { get; set; } = -1;

	/// <summary>
	/// The wheel's speed in days per second (the wheel turns the date back as it turns forward).
	/// </summary>
	public static double JDPerSec
	{
		get { return Spinner == null ? 0 : -Spinner.getJDPerSec(); }
	}

	/// <summary>
	/// The speed while the user drags the wheel.
	/// </summary>
	public static double TouchJDPerSec
	{
		get { return Spinner == null ? 0 : Spinner.getTouchJDPerSec(); }
	}

	/// <summary>
	/// The wheel's speed step, saved and restored with the speed.
	/// </summary>
	public static int JDMode { get; private set; }

	public static float SliderSpeed
	{
		get { return Spinner == null ? 0 : Spinner.SliderSpeed; }
		set
		{
			if (Spinner != null)
				Spinner.SliderSpeed = value;
		}
	}

	public static void SetJDSpeedAndMode(double jdPerSec, int mode)
	{
		JDMode = mode;
		if (Spinner != null)
			Spinner.setJDPerSec(-jdPerSec, Manager.sliderScale);
	}

	public static void SetDateLimits(double minJD, double maxJD)
	{
		_minJD = minJD;
		_maxJD = maxJD;
		JD = _jd;
	}

	public static void Pause()
	{
		if (Spinner != null)
			Spinner.Pause();
	}

	public static void Resume()
	{
		if (Spinner != null)
			Spinner.Resume();
	}
}
