/*
 * Computes satellite positions from element sets through the OrbitTools propagator. GetPosition
 * keeps the date inside the valid window, then picks the newest set whose epoch comes before that
 * date. It propagates by minutes from that epoch and scales the kilometre result by 1/6400. It
 * then reorders the axes, rotates into the equator frame and keeps the point at least 1.08 units
 * from the origin.
 */
using System.Collections.Generic;
using Evrerel.Lib;
using Zeptomoby.OrbitTools;

namespace Evrerel.Space
{
	public class ArtificialSatelliteObjectMath : IBodyMath
	{
		Orbit _orbit;
		List<Orbit> _orbits;
		private double _orbitSize;
		public double minDate = new Julian(1957, 1.0f).Date;
		public double maxDate;

		public ArtificialSatelliteObjectMath(Orbit orbit)
		{
			_orbit = orbit;

			// The valid window starts as one year either side of the first set's epoch.
			minDate = _orbit.Epoch.Date - 365;
			maxDate = _orbit.Epoch.Date + 365;

			var p1 = GetPosition(_orbit.Epoch.Date);
			var p2 = GetPosition(_orbit.Epoch.Date + GetOrbitPeriod() * 0.5);
			// The size is the distance between the positions at the epoch and at half a period
			// later.
			_orbitSize = Vector3D.Distance(p1, p2);
		}

		//by default, rotate coordinates from ecliptic space to equator space
		public static QuaternionD J2000EquatorFrameRot = QuaternionD.AngleAxis(-0.4090928022894658, Vector3D.right);

		public bool HasRotation()
		{
			return false;
		}

		public virtual QuaternionD GetSpin(double jd)
		{
			throw new System.NotImplementedException();
		}

		public virtual QuaternionD GetEquatorOrientation(double jd)
		{
			throw new System.NotImplementedException ();
		}

		public Vector3D GetPosition(double jd)
		{
			if (jd < minDate) {
				jd = minDate;
			} else if (jd > maxDate) {
				jd = maxDate;
			}

			Orbit orbit = _orbit;
			if (_orbits != null) {
				// If no epoch is earlier than jd, the first (earliest) set is used.
				orbit = _orbits.FindLast (o => o.Epoch.Date < jd);
				if (orbit == null) {
					orbit = _orbits [0];
				}
			}
				
			// Converts days to minutes: half a day after the epoch gives 720.
			var dt = (jd - orbit.Epoch.Date) * 24 * 60;
			var pos_vel = orbit.getPosition (dt);

			pos_vel.SetUnitsKm ();
			var p = pos_vel.Position;
			p.Mul (1.0f / 6400);

			// Maps (x, y, z) to (-x, z, -y) before the frame rotation.
			var pos = new Vector3D (-p.X, p.Z, -p.Y);
			pos = J2000EquatorFrameRot * pos;
			if (pos.magnitude < 1.08f) {
				pos = 1.08f * pos.normalized;
			}
			return pos;
		}

		public double GetOrbitPeriod()
		{
			return _orbit.Period.TotalDays;
		}

		public double GetOrbitSize()
		{
			return _orbitSize;
		}
		public double GetRotationPeriod()
		{
			return 0.0;
		}

		public bool Validate(double jd)
		{
			return jd >= minDate && jd <= maxDate;
		}
		public double GetMaxValidDate()
		{
			return maxDate;
		}
		public double GetMinValidDate()
		{
			return minDate;
		}

		public void AddTles(List<Orbit> tles) {
			// No sets leaves the orbits and dates as they are.
			if (tles.Count == 0) {
				return;
			}
			if (_orbits == null) {
				_orbits = new List<Orbit>();
			}
			foreach (var orbit in tles) {
				// Inserts before the first later epoch, keeping the list in ascending order. A set
				// with an equal epoch goes after those already present.
				var index = _orbits.FindIndex (o => o.Epoch.Date > orbit.Epoch.Date);
				if (index < 0) {
					index = _orbits.Count;
				}
				_orbits.Insert (index, orbit);
			}
			// Only the lower bound moves to the earliest epoch; maxDate stays as the constructor
			// set it.
			minDate = _orbits [0].Epoch.Date;
		}

		public string NoradId
		{
			get{ return _orbit.SatNoradId; }
		}
	}

}
