using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Evrerel.Network
{
	/// <summary>
	/// Manages the store's content downloads, one RemoteFile per local path. Owners (store entries,
	/// by inappID) register a progress and a completion delegate per file; both are called from Update,
	/// on the main thread. A finished file is forgotten, so the next CreateRemoteFile starts afresh.
	/// </summary>
	public class RemoteFileLoader : MonoBehaviour
	{
		/// <summary>Raised inside CreateRemoteFile with the local path, before processing starts.</summary>
		public static event Action<string> RemoteFileAdded;

		class Transfer
		{
			public RemoteFile file;
			public long reported = -1;
			public HashSet<string> owners = new HashSet<string>();
			public Dictionary<string, KeyValuePair<RemoteFile.ProgressDelegate, RemoteFile.CompleteDelegate>> listeners =
				new Dictionary<string, KeyValuePair<RemoteFile.ProgressDelegate, RemoteFile.CompleteDelegate>>();
		}

		readonly Dictionary<string, Transfer> _transfers = new Dictionary<string, Transfer>();

		static RemoteFileLoader _instance;

		public static RemoteFileLoader Instance
		{
			get
			{
				return Utils.PersistentComponent(ref _instance);
			}
		}

		/// <summary>Null when the url cannot be fetched from.</summary>
		public RemoteFile CreateRemoteFile(string url, string localPath)
		{
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
				return null;
			Transfer transfer;
			if (!_transfers.TryGetValue(localPath, out transfer))
			{
				transfer = new Transfer { file = new RemoteFile(url, localPath) };
				_transfers[localPath] = transfer;
			}
			if (RemoteFileAdded != null)
				RemoteFileAdded(localPath);
			return transfer.file;
		}

		public void StartFileProcessing(string localPath, string ownerId)
		{
			Transfer transfer;
			if (!_transfers.TryGetValue(localPath, out transfer))
				return;
			transfer.owners.Add(ownerId);
			transfer.file.Start();
		}

		/// <summary>The transfer stops when no owner wants it any more.</summary>
		public void StopFileProcessing(string localPath, string ownerId)
		{
			Transfer transfer;
			if (!_transfers.TryGetValue(localPath, out transfer))
				return;
			transfer.owners.Remove(ownerId);
			if (transfer.owners.Count == 0)
				transfer.file.Stop();
		}

		public bool IsLoadingAnyFile(string ownerId)
		{
			return _transfers.Values.Any(t => t.owners.Contains(ownerId) && t.file.IsLoading);
		}

		/// <summary>An owner has one pair of delegates per file; registering again replaces it.</summary>
		public void RegisterDelegates(string ownerId, string localPath, RemoteFile.ProgressDelegate progress, RemoteFile.CompleteDelegate complete)
		{
			Transfer transfer;
			if (_transfers.TryGetValue(localPath, out transfer))
				transfer.listeners[ownerId] = new KeyValuePair<RemoteFile.ProgressDelegate, RemoteFile.CompleteDelegate>(progress, complete);
		}

		void Update()
		{
			foreach (var pair in _transfers.ToList())
			{
				var transfer = pair.Value;
				bool finished = transfer.file.Finished;
				long loaded = transfer.file.Loaded;
				if (loaded != transfer.reported && (finished || transfer.file.IsLoading))
				{
					transfer.reported = loaded;
					foreach (var listener in transfer.listeners.Values.ToList())
						listener.Key(loaded, pair.Key);
				}
				if (finished)
				{
					_transfers.Remove(pair.Key);
					foreach (var listener in transfer.listeners.Values.ToList())
						listener.Value(transfer.file.Status, pair.Key);
				}
			}
		}
	}
}
