using UnityEngine;

namespace Evrerel
{
	/// <summary>
	/// What the program needs to know about the device: screen density, whether it is a tablet,
	/// its performance tier and the platform name used in content URLs.
	/// </summary>
	public static class Device
	{
		// Screen density in dots per inch; 0 when the platform does not report it.
		public static float dpi
		{
			get { return Screen.dpi; }
		}

		// A screen with a diagonal of at least 6.5 inches counts as a tablet; unknown density
		// counts as a phone.
		public static bool IsTablet
		{
			get
			{
				if (dpi == 0)
					return false;
				float w = Screen.width / dpi, h = Screen.height / dpi;
				return Mathf.Sqrt(w * w + h * h) >= 6.5f;
			}
		}

		// Performance tier: 1 low, 2 middle, 3 high. Desktops are high; mobiles go by memory.
		public static int Quality
		{
			get
			{
				if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
					return 3;
				int mem = SystemInfo.systemMemorySize;
				return mem >= 1536 ? 3 : (mem >= 768 ? 2 : 1);
			}
		}

		public static string PlatformName
		{
			get
			{
				switch (Application.platform)
				{
					case RuntimePlatform.Android:
						return "Android";
					case RuntimePlatform.IPhonePlayer:
						return "iOS";
					case RuntimePlatform.WindowsPlayer:
					case RuntimePlatform.WindowsEditor:
						return "Windows";
					default:
						return "MacOSX";
				}
			}
		}
	}
}
