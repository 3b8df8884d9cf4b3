// Stand-in for the engine (Unity): the displays, the device's own and an external one the host connects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RenderBuffer { }

	public partial class Display
	{
		static readonly List<Display> _displays = new List<Display> { new Display(0, 0) };
		readonly int _width, _height;

		Display(int width, int height) { _width = width; _height = height; }

		public static Display main { get { return _displays[0]; } }
		public static Display[] displays { get { return _displays.ToArray(); } }
		public static event Action onDisplaysUpdated;

		// The main display is the screen; an external one has its own size.
		public int renderingWidth { get { return this == main ? Screen.width : _width; } }
		public int renderingHeight { get { return this == main ? Screen.height : _height; } }
		public bool active { get; private set; }
		public RenderBuffer colorBuffer { get { return new RenderBuffer(); } }
		public RenderBuffer depthBuffer { get { return new RenderBuffer(); } }
		public void Activate() { active = true; }

		// The host's side: a second display is plugged in or taken away.
		public static void Connect(int width, int height)
		{
			_displays.Add(new Display(width, height));
			if (onDisplaysUpdated != null)
				onDisplaysUpdated();
		}
		public static void Disconnect()
		{
			if (_displays.Count > 1)
				_displays.RemoveRange(1, _displays.Count - 1);
			if (onDisplaysUpdated != null)
				onDisplaysUpdated();
		}
	}

	public partial class Camera
	{
		public void SetTargetBuffers(RenderBuffer colorBuffer, RenderBuffer depthBuffer) { }
	}
}
