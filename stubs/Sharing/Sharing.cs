// Stand-in for the native social-sharing plugin (e-mail, Facebook, Twitter, share dialog): no
// sharing service exists here, so every share finishes with an error and never succeeds.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
	public class Sharing
	{
		public enum SharingMode { Email, Facebook, Twitter, Other }
		public enum SharingResult { Successful, Error }

		public delegate void SharingFinishedHandler(SharingMode mode, SharingResult result);

		static readonly Sharing _instance = new Sharing();
		public static Sharing Instance
		{
			get { return _instance; }
		}

		public static List<Camera> screenshotCameras = new List<Camera>();

		public event SharingFinishedHandler onSharingFinished;

		void Finish(SharingMode mode)
		{
			if (onSharingFinished != null)
				onSharingFinished(mode, SharingResult.Error);
		}

		public void ShareEmail(string body, string attachmentPath, string subject, string recipient) { Finish(SharingMode.Email); }
		public void ShareFacebook(string text, string attachmentPath, string mimeType) { Finish(SharingMode.Facebook); }
		public void ShareTwitter(string text, string attachmentPath, string mimeType) { Finish(SharingMode.Twitter); }
		public static void ShowShareOtherDialog(string title, string path, string mimeType) { _instance.Finish(SharingMode.Other); }

		// Nothing is rendered here, so no screenshot file is written.
		public static IEnumerator CaptureScreenshot(string fileName, Action done, int width, int height)
		{
			yield return new WaitForEndOfFrame();
		}

		// Runs the action once the screenshot file exists.
		public static IEnumerator actionWithScreenshot(Action action, string path)
		{
			while (!System.IO.File.Exists(path))
				yield return null;
			action();
		}
	}
}
