using UnityEngine;
using System.Runtime.CompilerServices;

namespace Platform
{	
	/// <summary>
	/// Dispatches application events.
	/// </summary>
	public abstract class UIEventsDispatcher
	{
		/// <summary>
		/// Backing field for the event, with its own add and remove, so the static event can carry
		/// a synchronized accessor.
		/// </summary>
		static DispatcherEvent _applicationDidBecomeActive;
		
		public static event DispatcherEvent applicationDidBecomeActive {
			// Synchronized on a static accessor locks on the type, so add and remove from
			// different threads do not lose handlers.
			[MethodImplAttribute(MethodImplOptions.Synchronized)]
			add {
				_applicationDidBecomeActive += value;
			}

			[MethodImplAttribute(MethodImplOptions.Synchronized)]
			remove {
				_applicationDidBecomeActive -= value;
			}
		}

		public delegate void DispatcherEvent();
		public delegate void DispatcherEventWithString(string str);
		
		/// <summary>
		/// Always returns the no-op dispatcher.
		/// </summary>
		public static UIEventsDispatcher TmpDispatcher()
		{
			return new NullUIEventsDispatcher();	
		}
		
		public abstract void GetCassiniPicture(string picPath, int id);

		public static void OnApplicationDidBecomeActiveEvent()
		{
			// The null check skips the call when no handler is subscribed. The field is read once,
			// so a handler removed on another thread in between cannot lead to a null call.
			DispatcherEvent handler = _applicationDidBecomeActive;
			if(handler != null)
				handler();
		}
	}
	
	class NullUIEventsDispatcher : UIEventsDispatcher
	{
		public NullUIEventsDispatcher()
		{
		}

		public override void GetCassiniPicture(string picPath, int id){}			
	}
}
