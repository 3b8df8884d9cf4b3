using System;
using System.Collections;
using System.IO.Compression;
using System.Threading.Tasks;
using Evrerel.Network;
using UnityEngine;

namespace Evrerel
{
	/// <summary>
	/// Unzips on a worker thread and calls back on the main thread once done. FolderMode keeps the
	/// zip's folders under the destination. A failed extraction is logged and never calls back.
	/// </summary>
	public static class ThreadedExtractor
	{
		public enum ExtractMode
		{
			FolderMode
		}

		public static void Extract(string zipPath, string destDir, ThreadedExtractor.ExtractMode mode, Action done)
		{
			var task = Task.Run(() => ZipFile.ExtractToDirectory(zipPath, destDir, true));
			RemoteFileLoader.Instance.StartCoroutine(Finish(task, zipPath, done));
		}

		static IEnumerator Finish(Task task, string zipPath, Action done)
		{
			while (!task.IsCompleted)
				yield return null;
			if (task.IsFaulted)
				Debug.LogError("Extracting " + zipPath + " failed: " + task.Exception.GetBaseException().Message);
			else if (done != null)
				done();
		}
	}
}
