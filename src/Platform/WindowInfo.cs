/*
 * Exposes window queries and actions as static methods that forward to one implementation picked
 * in the static constructor. The macOS editor and player get DesktopWindowInfo, which calls the
 * UnityGLExtension native library, and every other platform gets IOSWindowInfo with fixed answers.
 * On the desktop path, native code calls OnFullscreenPrivate when fullscreen changes. It resizes
 * Unity's screen to match the window and stores the mode in PlayerPrefs. On entering fullscreen it
 * also arms a counter that later UpdateMainWindow calls count down to a native fullscreen toggle.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace Platform
{
	public static class WindowInfo
	{
		interface IWindowInfoImpl{
			bool InputTrackingByOtherWindow ();
			bool IsFullscreen();
			void ToggleFullscreen();
			void UpdateMainWindow();
			float YDisplacement();
			void ExitApplication();
			Vector2 GetWindowResolution();
			bool MouseOnWindowHeader();
			bool Miniaturizing();
			void LogMessage(string str);
		}
					
		class DesktopWindowInfo : IWindowInfoImpl {
			const string ExtLib = "UnityGLExtension";
			
			
			private delegate void OnFullscreenDelegate(bool fullscreen);
			
			private delegate void OnResizeDelegate(float width, float height);		
			
			/// <summary>
			/// Countdown armed by OnFullscreenPrivate on entering fullscreen; zero means no toggle
			/// is pending, and UpdateMainWindow toggles when it decrements to zero.
			/// </summary>
			static int shouldToggleFullscreen = 0;

			/// <summary>
			/// Held for the life of the process, so the GC cannot collect the delegate native code
			/// calls back through.
			/// </summary>
			static OnFullscreenDelegate onFullscreen = OnFullscreenPrivate;


			[DllImport(ExtLib, EntryPoint="__searchWindowsHitTest")]
			private static extern bool __searchWindowsHitTest();

			[DllImport(ExtLib, EntryPoint="__moviesWindowsHitTest")]
			private static extern bool __moviesWindowsHitTest();


			[DllImport(ExtLib, EntryPoint="__bookmarksWindowsHitTest")]
			private static extern bool __bookmarksWindowsHitTest();


			[DllImport(ExtLib, EntryPoint="__optionsWindowsHitTest")]
			private static extern bool __optionsWindowsHitTest();


			[DllImport(ExtLib, EntryPoint="__sharingWindowsHitTest")]
			private static extern bool __sharingWindowsHitTest();
			
			[DllImport(ExtLib, EntryPoint="__toggleFullscreen")]
			private static extern void __toggleFullscreen();

			[DllImport(ExtLib, EntryPoint="__updateMainWindow")]
			private static extern void __updateMainWindow();


			[DllImport(ExtLib, EntryPoint="__isFullscreen")]
			private static extern bool __isFullscreen();

			[DllImport(ExtLib, EntryPoint="__registerOnFullscreenCallback")]
			private static extern void __registerOnFullscreenCallback(OnFullscreenDelegate del);

			[DllImport(ExtLib, EntryPoint="__getYDisplacement")]
			private static extern float __getYDisplacement();

			[DllImport(ExtLib, EntryPoint="__exitApplication")]
			private static extern void __exitApplication();

			[DllImport(ExtLib, EntryPoint="__registerOnResizeCallback")]
			private static extern void __registerOnResizeCallback(OnResizeDelegate del);
			

			[DllImport(ExtLib, EntryPoint="__getMainWindowContentFrame")]
			private static extern NSRect __getMainWindowContentFrame();


			[DllImport(ExtLib, EntryPoint="__mouseOnWindowHeader")]
			private static extern bool __mouseOnWindowHeader();

			
			[DllImport(ExtLib, EntryPoint="__isMiniaturazing")]
			private static extern bool __isMiniaturazing();

			
			[DllImport(ExtLib, EntryPoint="__SetIsEditor")]
			private static extern void __SetIsEditor(bool isEditor);

			[DllImport(ExtLib, EntryPoint="__logMessage")]
			private static extern bool __logMessage(string str);

			/// <summary>
			/// Registers the fullscreen callback and tells native code whether this is the macOS
			/// editor; WindowInfo's static constructor creates the only instance, so this runs once
			/// per process.
			/// </summary>
			public DesktopWindowInfo()
			{
				__registerOnFullscreenCallback(onFullscreen);
				__SetIsEditor(Application.platform == RuntimePlatform.OSXEditor);
			}
			
			private static Vector2 GetWindowResolutionPrivate()
			{
				NSRect rect = __getMainWindowContentFrame();
				return new Vector2(rect.size.x, rect.size.y);
			}
			
			/// <summary>
			/// Sequential layout lets the native return value map field by field: origin, then
			/// size, each two floats.
			/// </summary>
			[StructLayout(LayoutKind.Sequential)]
			struct NSRect {
				public Vector2 origin;
				public Vector2 size;
			}

			public virtual bool Miniaturizing ()
			{
				return __isMiniaturazing();
			}

			public virtual Vector2 GetWindowResolution ()
			{
				return GetWindowResolutionPrivate();
			}
			
			/// <summary>
			/// Keeps Unity's screen size in line with the native window after a fullscreen change,
			/// and saves the new mode at once under IsLionFullscreen.
			/// </summary>
			public static void OnFullscreenPrivate(bool fullscreen)
			{					
				WindowInfo.LogMessage("OnFullscreenPrivate " + fullscreen);
				
				if (fullscreen) {
					Resolution r = Screen.currentResolution;
					// Resizes only when the height differs from the display's current resolution,
					// passing false as the fullscreen flag, and updates the native window after
					// the resize.
					if (Screen.height != r.height) {
						WindowInfo.LogMessage("Screen.SetResolution " + r.width + " " + r.height);
						Screen.SetResolution(r.width, r.height, false);
						__updateMainWindow();
					}
					// Arms the countdown so that the third UpdateMainWindow call after this one
					// triggers the native toggle.
					shouldToggleFullscreen = 3;
					PlayerPrefs.SetInt("IsLionFullscreen", 1);
					PlayerPrefs.Save();
				} else {
					// The window size is truncated to whole pixels, so a 1280.6 by 800.4 frame
					// becomes 1280 by 800.
					Vector2 v = GetWindowResolutionPrivate();
					int width = (int)v.x;
					int height = (int)v.y;
					
					if (Screen.height != height) {
						WindowInfo.LogMessage("Screen.SetResolution " + width + " " + height);
						Screen.SetResolution(width, height, false);
						__updateMainWindow();
					}
						
					PlayerPrefs.SetInt("IsLionFullscreen", 0);
					PlayerPrefs.Save();
				}
			}
			
			public virtual bool MouseOnWindowHeader()
			{
				return __mouseOnWindowHeader();
			}
			
			/// <summary>
			/// The || chain stops at the first window whose hit test reports true, so later hit
			/// tests are not called.
			/// </summary>
			public virtual bool InputTrackingByOtherWindow()
			{
				return __searchWindowsHitTest() || 
				       __moviesWindowsHitTest() ||
				       __bookmarksWindowsHitTest() ||
				       __optionsWindowsHitTest() ||
				       __sharingWindowsHitTest();
			}
			
			public virtual bool IsFullscreen()
			{
				return __isFullscreen();
			}
			
			public virtual float YDisplacement()
			{
				return __getYDisplacement();
			}

			/// <summary>
			/// The native update always runs first. Starting from 3, successive calls leave 2, then
			/// 1, then 0, and only that third call toggles fullscreen; at 0 nothing further
			/// happens.
			/// </summary>
			public virtual void UpdateMainWindow()
			{
				__updateMainWindow();
				
				if (shouldToggleFullscreen > 0) {
				    shouldToggleFullscreen--;
				    
				    if (shouldToggleFullscreen == 0) {
				        __toggleFullscreen();
				    }
				}
			}
			
			public virtual void ToggleFullscreen()
			{
				__toggleFullscreen();
			}
			
			public virtual void ExitApplication()
			{
				__exitApplication();
			}
			
			public virtual void LogMessage(string str)
			{
				__logMessage(str);
			}
		}
		
		/// <summary>
		/// Reports fullscreen, no header or other windows, zero displacement and Unity's Screen
		/// size; every action and log call does nothing.
		/// </summary>
		class IOSWindowInfo : IWindowInfoImpl {
			public IOSWindowInfo(){}
			
			public virtual bool InputTrackingByOtherWindow()
			{
				return false;
			}
			
			public virtual bool IsFullscreen()
			{
				return true;
			}
			
			public virtual void ToggleFullscreen()
			{}
			
			public virtual void UpdateMainWindow(){}
			
			public virtual float YDisplacement()
			{
				return 0.0f;
			}
			
			public virtual void ExitApplication(){}
			
			public virtual Vector2 GetWindowResolution()
			{
				return new Vector2(Screen.width, Screen.height);
			}

			public virtual bool MouseOnWindowHeader()
			{
				return false;
			}

			public virtual bool Miniaturizing ()
			{
				return false;
			}

			public virtual void LogMessage(string str){}
		}
		
		private static IWindowInfoImpl _impl;
		
		/// <summary>
		/// Runs on first use of WindowInfo; on macOS this also registers the native callback
		/// through DesktopWindowInfo's constructor.
		/// </summary>
		static WindowInfo()
		{
			if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer) {
				_impl = new DesktopWindowInfo();
			} else {
				_impl = new IOSWindowInfo();
			}
		}
		
		public static bool InputTrackingByOtherWindow()
		{
			return _impl.InputTrackingByOtherWindow();
		}
		
		public static bool IsFullscreen()
		{
			return _impl.IsFullscreen();
		}
		
		public static void UpdateMainWindow()
		{
			_impl.UpdateMainWindow();
		}
		
		public static float YDisplacement()
		{
			return _impl.YDisplacement();
		}
		
		public static void ExitApplication()
		{
			_impl.ExitApplication();
		}
		
		public static Vector2 GetWindowResolution()
		{
			return _impl.GetWindowResolution();
		}		

		public static bool MouseOnWindowHeader()
		{
			return _impl.MouseOnWindowHeader();
		}

		public static bool Miniaturizing()
		{
			return _impl.Miniaturizing();
		}

		public static void LogMessage(string str)
		{
			_impl.LogMessage(str);
		}

		/// <summary>
		/// Calls the desktop handler directly, whichever implementation _impl holds.
		/// </summary>
		public static void OnFullscreenPrivate(bool fullscreen)
		{
			DesktopWindowInfo.OnFullscreenPrivate(fullscreen);
		}
	}
}
