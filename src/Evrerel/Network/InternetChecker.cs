using UnityEngine;

namespace Evrerel.Network
{
	/// <summary>
	/// Watches whether the content server can be reached, probing the store prefs file on it every
	/// CheckInterval seconds (or at once after ForceCheck). InternetAvailableAction is raised on the
	/// main thread each time the server becomes reachable.
	/// </summary>
	public class InternetChecker : MonoBehaviour
	{
		public System.Action InternetAvailableAction;
		public float CheckInterval = 30f;

		public bool Available { get; private set; }

		WWW _probe;
		float _nextCheck;

		static InternetChecker _instance;

		public static InternetChecker Instance
		{
			get
			{
				return Utils.PersistentComponent(ref _instance);
			}
		}

		public void ForceCheck()
		{
			_nextCheck = 0;
		}

		void Update()
		{
			if (_probe == null)
			{
				if (Time.time >= _nextCheck)
					_probe = new WWW(TuneStore.StoreServerURL + TuneStore.StorePrefsName);
				return;
			}
			if (!_probe.isDone)
				return;
			bool wasAvailable = Available;
			Available = _probe.error == null;
			_probe = null;
			_nextCheck = Time.time + CheckInterval;
			if (Available && !wasAvailable && InternetAvailableAction != null)
				InternetAvailableAction();
		}
	}
}
