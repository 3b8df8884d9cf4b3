using System.Collections.Generic;

namespace Liba
{
	/// <summary>
	/// Timeline of tracks played together: Position (0..1) is mapped onto the longest track.
	/// </summary>
	public class Animation
	{
		private readonly List<IAnimationObject> _objects = new List<IAnimationObject>();

		public void Add(IAnimationObject obj)
		{
			_objects.Add(obj);
		}

		public float Position
		{
			set
			{
				float length = 0;
				foreach (var obj in _objects)
					length = UnityEngine.Mathf.Max(length, obj.Length);
				foreach (var obj in _objects)
					obj.ChangeTime(value * length);
			}
		}
	}
}
