using System;
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// The time machine's controls: the picker that shows the date and opens the wheel, and the wheel
	/// (spinner) that turns the date. It gives the wheel the simulation's date as its value, within
	/// the selection's date limits, and follows real time in "now" mode.
	/// </summary>
	public class TimeManager : Control, IValueProvider
	{
		/// <summary>
		/// Wheel pixels per day.
		/// </summary>
		public float sliderScale = 40f;

		public TimePicker timePicker;
		public OriginalSpinner timeSpinner;

		public event Action NowChanged;

		bool _now;

		public double JD
		{
			get { return TimeMachineManager.JD; }
		}

		public bool Now
		{
			get { return _now; }
			set
			{
				if (_now == value)
					return;
				_now = value;
				if (value)
					TimeMachineManager.Now = true;
				if (NowChanged != null)
					NowChanged();
			}
		}

		public bool PickerOpened
		{
			get { return timePicker.Opened; }
			set { timePicker.Opened = value; }
		}

		public void Init()
		{
			TimeMachineManager.Manager = this;
			timeSpinner.valueProvider = this;
			timeSpinner.setJDPerSec(0, sliderScale);
			// Touching the wheel leaves "now" mode.
			timeSpinner.OnChanged = delegate { States.isNow = false; };
			_now = !States.isNow;
			Now = States.isNow;
		}

		public void SetDateLimits(double minJD, double maxJD)
		{
			TimeMachineManager.SetDateLimits(minJD, maxJD);
		}

		public Material GetSpinnerMaterial()
		{
			return timeSpinner.renderer.sharedMaterial;
		}

		public double GetValue()
		{
			return TimeMachineManager.JD;
		}

		/// <summary>
		/// Takes the wheel's new date; true when a date limit held it back, and the wheel then
		/// strains against the limit.
		/// </summary>
		public bool UpdateValue(double value)
		{
			TimeMachineManager.JD = value;
			return TimeMachineManager.JD != value;
		}

		public float GetMaxSpeed()
		{
			return TimeMachineManager.MaxJDPerSec;
		}

		void Update()
		{
			timePicker.ShowDate(TimeMachineManager.JD);
		}
	}
}
