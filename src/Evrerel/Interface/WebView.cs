/*
 * Wraps an Android Java web view plugin object in a layout Control. Init creates that object once,
 * OnLayout turns the control's centred position and size into screen margins through SetRect, and
 * loads go through LoadURL, which records the loaded URL so an earlier page written from a string
 * can be deleted. CallFromJS and OnLoadingMessageAndroid pass incoming strings to OnUrlLoading.
 */
using System;
using System.IO;
using UnityEngine;

namespace Evrerel.Interface
{
	public class WebView : Control
	{
		/// <summary>
		/// The return value matters only in OnLoadingMessageAndroid, where true lets the URL load;
		/// CallFromJS ignores it.
		/// </summary>
		public delegate bool OnUrlLoadingDelegate(WebView who, string url);

		private Action<string> callback;

		private string loadedURL = string.Empty;

		public OnUrlLoadingDelegate OnUrlLoading;

		private bool initDone;

		private int pLeft;

		private int pTop;

		private int pWidth;

		private int pHeight;

		private AndroidJavaObject webView;

		private Material m_blacktoalphamaterial;

		// The page last written from a string, by LoadHTMLstring or LoadHtmlStringWithLocalHtmlResources:
		// the only local file the view deletes.
		internal string tmpPath;

		public override void Awake()
		{
			Init();
		}

		public void Init()
		{
			// Awake and any direct Init call share this guard, so only one Java object is created.
			if (!initDone)
			{
				initDone = true;
				callback = delegate(string msg)
				{
					if (OnUrlLoading != null)
					{
						OnUrlLoading(this, msg);
					}
				};
				webView = new AndroidJavaObject("net.gree.unitywebview.WebViewPlugin");
				webView.Call("Init", name);
			}
		}

		private void OnDestroy()
		{
			// Passing an empty string deletes the loaded page written from a string.
			DeleteTMP(string.Empty);
			if (webView != null)
			{
				webView.Call("Destroy");
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			SetVisibility(false);
		}

		public void SetRect(int left, int top, int width, int height)
		{
			// An unchanged rect makes no native call. Margins example: on a 1920x1080 screen, rect
			// (100, 50, 800, 600) gives right 1020 and bottom 430.
			if (left != pLeft || top != pTop || width != pWidth || height != pHeight)
			{
				pLeft = left;
				pTop = top;
				pWidth = width;
				pHeight = height;
				if (webView != null)
				{
					webView.Call("SetMargins", left, top, Screen.width - left - width, Screen.height - top - height);
				}
			}
		}

		public void SetVisibility(bool v)
		{
			if (webView != null)
			{
				webView.Call("SetVisibility", v);
			}
		}

		private void DeleteTMP(string url)
		{
			if (!(loadedURL == string.Empty))
			{
				Uri uri = new Uri(loadedURL);
				// Only a page written from a string is deleted, not a local file a link loaded.
				// Reloading the same path keeps the file, since LoadHTMLstring rewrites tmp.html
				// just before loading it.
				if (loadedURL != url && uri.IsFile && uri.LocalPath == tmpPath)
				{
					File.Delete(uri.LocalPath);
				}
			}
		}

		public bool LoadURL(string url)
		{
			if (string.IsNullOrEmpty(url))
			{
				Debug.Log("WebView loadURL url is empty or null");
				return false;
			}
			Debug.Log("WebView loadURL " + url + " to webView " + name);
			// A blank page leaves loadedURL untouched, so it neither deletes nor forgets the page
			// written from a string.
			if (url != "about:blank")
			{
				DeleteTMP(url);
				loadedURL = url;
			}
			if (webView != null)
			{
				webView.Call("LoadURL", url);
				return true;
			}
			return false;
		}

		public void EvaluateJS(string js)
		{
			if (webView != null)
			{
				// Script runs as a javascript: URL sent straight to the plugin, bypassing LoadURL,
				// so loadedURL is kept.
				webView.Call("LoadURL", "javascript:" + js);
			}
		}

		public void LoadHTMLstring(string htmlString)
		{
			string path = Path.Combine(Application.temporaryCachePath, "tmp.html");
			Utils.WriteAllText(path, htmlString);
			LoadURL(path);
			tmpPath = path;
		}

		public void CallFromJS(string message)
		{
			Debug.Log(message);
			if (callback != null)
			{
				callback(message);
			}
		}

		public void SetAlpha(float alpha)
		{
			if (webView != null)
			{
				webView.Call("SetAlpha", alpha);
			}
		}

		public void Update()
		{
		}

		protected Material blacktoalphamaterial
		{
			get
			{
				// The material is built once; if the shader is missing it stays null and the
				// lookup repeats on the next access.
				if (m_blacktoalphamaterial == null)
				{
					Shader shader = Shader.Find("Custom/TransparentWebView");
					if (shader != null)
					{
						m_blacktoalphamaterial = new Material(shader);
						m_blacktoalphamaterial.hideFlags = HideFlags.DontSave;
					}
				}
				return m_blacktoalphamaterial;
			}
		}

		public override void OnLayout()
		{
			// Position is the centre, relative to the screen centre with y up. Example: a 1000x800
			// screen with position (0,0) and size (200,100) gives left 400 and top 350.
			Vector2 min = base.position - base.size / 2f;
			Vector2 max = base.position + base.size / 2f;
			int width = Math.Max(1, (int)base.size.x);
			int height = Math.Max(1, (int)base.size.y);
			SetRect((int)(min.x + Screen.width / 2f), (int)(Screen.height / 2f - max.y), width, height);
		}

		public override bool IsScrollable()
		{
			return true;
		}

		public void OnLoadingMessageAndroid(string message)
		{
			Debug.Log("OnLoadingMessageAndroid:" + message);
			// With no delegate the URL loads; otherwise the delegate's answer decides.
			if (OnUrlLoading == null || OnUrlLoading(this, message))
			{
				LoadURL(message);
			}
		}
	}
}
