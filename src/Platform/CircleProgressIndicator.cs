/*
 * Routes a show/hide request for a circular progress indicator to an implementation chosen once by
 * the static constructor. On iPhone the request goes to a native function linked into the app; on
 * every other platform it does nothing.
 */
using UnityEngine;
using Platform.Mac;
using System.Runtime.InteropServices;

namespace Platform {
	public static class CircleProgressIndicator {
	    private static ICircleProgressImpl _impl;

	    static CircleProgressIndicator() {
	        if (Application.platform == RuntimePlatform.IPhonePlayer) {
	            _impl = new CircleProgressIOSImpl();
	        } else {
	            _impl = new CircleProgressMacImpl();
	        }
	    }

	    public static void Show(bool show) {
	        _impl.Show(show);
	    }

        interface ICircleProgressImpl {
            void Show(bool show);
        }

        class CircleProgressMacImpl : ICircleProgressImpl {
            public void Show(bool show) {
            }
        }

        class CircleProgressIOSImpl : ICircleProgressImpl {
            public void Show(bool show) {
                Native.__showCircleProgress(show);
            }

            /// <summary>
            /// __Internal binds the imports to symbols linked into the iOS app binary itself.
            /// </summary>
            class Native {
                private const string ExtensionLib = "__Internal";

                [DllImport(ExtensionLib)]
                public static extern void __showCircleProgress(bool show);
            }
        }
	}
}
