using System.Collections.Generic;

namespace Liba
{
	/// <summary>
	/// Boolean keyframe track: the value of the last key at or before the time; before the first
	/// key, the first key's value.
	/// </summary>
	public class EnvelopeBoolean
	{
		private readonly SortedList<float, bool> _keys = new SortedList<float, bool>();

		public void AddKey(float time, bool value)
		{
			_keys[time] = value;
		}

		public bool Evaluate(float time)
		{
			bool value = _keys.Count > 0 && _keys.Values[0];
			for (int i = 0; i < _keys.Count && _keys.Keys[i] <= time; i++)
				value = _keys.Values[i];
			return value;
		}

		public float Length
		{
			get { return _keys.Count > 0 ? _keys.Keys[_keys.Count - 1] : 0; }
		}
	}
}
