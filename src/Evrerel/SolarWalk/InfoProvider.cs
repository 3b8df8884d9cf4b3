using UnityEngine;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// Holds the object the info panel shows; one lives in each level.
	/// </summary>
	public class InfoProvider : MonoBehaviour
	{
		public static InfoProvider Instance { get; private set; }

		public IInfoObject InfoObject { get; set; }

		void Awake()
		{
			Instance = this;
		}
	}
}
