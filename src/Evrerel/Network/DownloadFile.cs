using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace Evrerel.Network
{
	/// <summary>
	/// Fetches a small file only when the server holds a newer one than the local copy (http
	/// If-Modified-Since, or the file dates for a file:// source). The local copy takes the server's
	/// date. The result comes back on the main thread.
	/// </summary>
	public class DownloadFile
	{
		public enum DownloadStatus
		{
			Success,
			NotModified,
			Error
		}

		/// <summary>force fetches whatever the dates say.</summary>
		public static void LoadWithDate(Uri url, string localPath, Action<DownloadFile.DownloadStatus> done, bool force)
		{
			var task = Task.Run(() => Load(url, localPath, force));
			RemoteFileLoader.Instance.StartCoroutine(Finish(task, done));
		}

		static IEnumerator Finish(Task<DownloadStatus> task, Action<DownloadStatus> done)
		{
			while (!task.IsCompleted)
				yield return null;
			if (done != null)
				done(task.Result);
		}

		static DownloadStatus Load(Uri url, string localPath, bool force)
		{
			try
			{
				DateTime? since = !force && File.Exists(localPath) ? File.GetLastWriteTimeUtc(localPath) : (DateTime?)null;
				DateTime modified;
				byte[] data;
				if (url.IsFile)
				{
					if (!File.Exists(url.LocalPath))
						throw new FileNotFoundException("not on the server", url.LocalPath);
					modified = File.GetLastWriteTimeUtc(url.LocalPath);
					if (since.HasValue && modified <= since.Value)
						return DownloadStatus.NotModified;
					data = File.ReadAllBytes(url.LocalPath);
				}
				else
				{
					var request = new HttpRequestMessage(HttpMethod.Get, url);
					if (since.HasValue)
						request.Headers.IfModifiedSince = since.Value;
					var response = RemoteFile.Http.SendAsync(request).Result;
					if (response.StatusCode == HttpStatusCode.NotModified)
						return DownloadStatus.NotModified;
					response.EnsureSuccessStatusCode();
					data = response.Content.ReadAsByteArrayAsync().Result;
					modified = response.Content.Headers.LastModified.HasValue ? response.Content.Headers.LastModified.Value.UtcDateTime : DateTime.UtcNow;
				}
				File.WriteAllBytes(localPath, data);
				File.SetLastWriteTimeUtc(localPath, modified);
				return DownloadStatus.Success;
			}
			catch (Exception e)
			{
				Debug.Log("DownloadFile " + url + ": " + e.Message);
				return DownloadStatus.Error;
			}
		}
	}
}
