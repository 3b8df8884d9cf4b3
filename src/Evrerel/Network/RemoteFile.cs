using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Evrerel.Network
{
	/// <summary>
	/// One file fetched on a worker thread into a local file. It resumes: bytes already in the local
	/// file are kept and the rest is asked for from that offset (an http Range, or a seek in a
	/// file:// source). RemoteFileLoader reports its progress and end on the main thread.
	/// </summary>
	public class RemoteFile
	{
		public enum LoadStatus
		{
			Complete,
			Interrupted
		}

		public delegate void ProgressDelegate(long loadedBytes, string localPath);
		public delegate void CompleteDelegate(RemoteFile.LoadStatus status, string localPath);

		internal static readonly HttpClient Http = new HttpClient();

		public string Url { get; private set; }
		public string LocalPath { get; private set; }

		long _loaded;
		Task<LoadStatus> _task;
		CancellationTokenSource _cancel;

		public RemoteFile(string url, string localPath)
		{
			Url = url;
			LocalPath = localPath;
			_loaded = File.Exists(localPath) ? new FileInfo(localPath).Length : 0;
		}

		public long Loaded { get { return Interlocked.Read(ref _loaded); } }
		public bool IsLoading { get { return _task != null && !_task.IsCompleted; } }
		public bool Finished { get { return _task != null && _task.IsCompleted; } }
		public LoadStatus Status { get { return _task.Result; } }

		public void Start()
		{
			if (IsLoading && !_cancel.IsCancellationRequested)
				return;
			if (_task != null)
				_task.Wait();
			_cancel = new CancellationTokenSource();
			var token = _cancel.Token;
			_task = Task.Run(() => Load(token));
		}

		public void Stop()
		{
			if (IsLoading)
				_cancel.Cancel();
		}

		LoadStatus Load(CancellationToken token)
		{
			try
			{
				long offset = File.Exists(LocalPath) ? new FileInfo(LocalPath).Length : 0;
				using (var input = Open(ref offset, token))
				using (var output = new FileStream(LocalPath, offset > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write))
				{
					Interlocked.Exchange(ref _loaded, offset);
					var buffer = new byte[64 * 1024];
					int read;
					while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
					{
						output.Write(buffer, 0, read);
						Interlocked.Add(ref _loaded, read);
						if (token.IsCancellationRequested)
							return LoadStatus.Interrupted;
					}
				}
				return LoadStatus.Complete;
			}
			catch (Exception e)
			{
				Debug.Log("RemoteFile " + Url + " interrupted: " + e.Message);
				return LoadStatus.Interrupted;
			}
		}

		// The source from offset on; offset drops to 0 when an http server sends the whole file.
		Stream Open(ref long offset, CancellationToken token)
		{
			var uri = new Uri(Url);
			if (uri.IsFile)
			{
				var file = File.OpenRead(uri.LocalPath);
				file.Seek(offset, SeekOrigin.Begin);
				return file;
			}
			var request = new HttpRequestMessage(HttpMethod.Get, uri);
			if (offset > 0)
				request.Headers.Range = new RangeHeaderValue(offset, null);
			var response = Http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token).Result;
			response.EnsureSuccessStatusCode();
			if (response.StatusCode != HttpStatusCode.PartialContent)
				offset = 0;
			return response.Content.ReadAsStreamAsync().Result;
		}
	}
}
