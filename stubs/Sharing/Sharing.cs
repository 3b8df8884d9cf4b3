// Stand-in for the native social-sharing plugin (e-mail, Facebook, Twitter, share dialog, screenshot):
// no sharing service exists here, so every share finishes with an error and never succeeds.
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

		// Nothing is rendered here: the old screenshot goes when a capture starts, and at the end of
		// the frame the new one is written as a blank picture (one black pixel).
		public static IEnumerator CaptureScreenshot(string fileName, Action done, int width, int height)
		{
			string path = System.IO.Path.Combine(Application.persistentDataPath, fileName ?? "screenshot.png");
			System.IO.File.Delete(path);
			yield return new WaitForEndOfFrame();
			System.IO.File.WriteAllBytes(path, BlankPng);
			if (done != null)
				done();
		}

		static readonly byte[] BlankPng =
		{
			0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x00, 0x00, 0x0D, 0x49, 0x48, 0x44, 0x52, 0x00, 0x00, 0x00, 0x01,
			0x00, 0x00, 0x00, 0x01, 0x08, 0x00, 0x00, 0x00, 0x00, 0x3A, 0x7E, 0x9B, 0x55, 0x00, 0x00, 0x00, 0x0A, 0x49, 0x44, 0x41,
			0x54, 0x78, 0xDA, 0x63, 0x60, 0x00, 0x00, 0x00, 0x02, 0x00, 0x01, 0xE5, 0x27, 0xDE, 0xFC, 0x00, 0x00, 0x00, 0x00, 0x49,
			0x45, 0x4E, 0x44, 0xAE, 0x42, 0x60, 0x82
		};

		// Runs the action once the screenshot file exists.
		public static IEnumerator actionWithScreenshot(Action action, string path)
		{
			while (!System.IO.File.Exists(path))
				yield return null;
			action();
		}
	}
}
