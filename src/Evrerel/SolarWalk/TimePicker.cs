using System;
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// Shows the simulation's date; a tap opens or closes the time wheel, and its "now" button
	/// returns time to now.
	/// </summary>
	public class TimePicker : Control
	{
		public bool Opened;

		SpriteText _date;

		public override void OnEnableImplEvrerel()
		{
			_date = GetChild<SpriteText>("Date");
			var now = GetChild<Button>("NowButton", false);
			if (now != null)
				now.OnButtonClick = delegate { States.isNow = true; };
		}

		public override void OnClick(Vector2 pos)
		{
			Opened = !Opened;
		}

		/// <summary>
		/// JD 2440587.5 is 1970-01-01 00:00 UTC; dates the calendar can't hold are shown as the JD.
		/// </summary>
		public void ShowDate(double jd)
		{
			if (_date == null)
				return;
			double days = jd - 2440587.5;
			_date.Text = Math.Abs(days) < 2900000
				? new DateTime(1970, 1, 1).AddDays(days).ToString("yyyy-MM-dd HH:mm")
				: jd.ToString("F1");
		}
	}
}
