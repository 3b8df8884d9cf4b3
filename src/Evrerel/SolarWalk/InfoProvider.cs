using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Evrerel.Network;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// Holds the object the info panel shows; one lives in each level. Its gallery is described per
	/// galleryTag in Resources "Gallery/&lt;tag&gt;" (one picture a line: id, sizes as WxH separated by
	/// commas, name, description, copyright URL, tab-separated). Pictures are kept under
	/// persistentDataPath/Gallery; a missing one is fetched from the content server's Gallery folder.
	/// </summary>
	public class InfoProvider : MonoBehaviour
	{
		public static InfoProvider Instance { get; private set; }

		public static Vector2 ImageSize = new Vector2(1024, 768);
		public static Vector2 ThumbSize = new Vector2(128, 96);

		public IInfoObject InfoObject { get; set; }

		string _galleryTag;
		List<GalleryPictureData> _gallery = new List<GalleryPictureData>();

		void Awake()
		{
			Instance = this;
		}

		public static string imagePath(string id, bool thumb, bool hiRes = false)
		{
			return Path.Combine(Application.persistentDataPath, "Gallery", id + (thumb ? "_thumb" : "") + (hiRes ? "@2x" : "") + ".jpg");
		}

		/// <summary>
		/// The pictures of InfoObject's gallery, read again when the object's tag changes.
		/// </summary>
		public List<GalleryPictureData> galleryDescription
		{
			get
			{
				string tag = InfoObject != null ? InfoObject.galleryTag : null;
				if (tag != _galleryTag)
				{
					_galleryTag = tag;
					_gallery = new List<GalleryPictureData>();
					var asset = tag != null ? Resources.Load("Gallery/" + tag, typeof(TextAsset)) as TextAsset : null;
					if (asset != null)
					{
						foreach (var line in asset.text.Split('\n'))
						{
							var f = line.TrimEnd('\r').Split('\t');
							if (f.Length < 5)
								continue;
							var sizes = Array.ConvertAll(f[1].Split(','), s => Array.ConvertAll(s.Split('x'), int.Parse));
							_gallery.Add(new GalleryPictureData(f[0], sizes, f[2], f[3], f[4]));
						}
					}
				}
				return _gallery;
			}
		}

		/// <summary>
		/// Fetches the picture when it is not here yet; once it is, the galleries that show it reload
		/// it. The file arrives under a ".part" name and takes its own name when complete.
		/// </summary>
		public void DownloadIfRequired(string id, bool thumb)
		{
			string path = imagePath(id, thumb);
			if (File.Exists(path))
				return;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			string part = path + ".part";
			var loader = RemoteFileLoader.Instance;
			var file = loader.CreateRemoteFile(TuneStore.ServerURL.TrimEnd('/') + "/Gallery/" + Path.GetFileName(path), part);
			if (file == null || file.IsLoading)
				return;
			loader.RegisterDelegates("gallery", part, delegate { }, delegate(RemoteFile.LoadStatus status, string localPath)
			{
				if (status != RemoteFile.LoadStatus.Complete || File.Exists(path))
					return;
				File.Move(part, path);
				if (thumb)
				{
					foreach (var list in FindObjectsOfType<GalleryHList>())
						list.ThumbUpdate(id);
					foreach (var list in FindObjectsOfType<GalleryVList>())
						list.ThumbUpdate(id);
				}
				foreach (var list in FindObjectsOfType<BigGalleryList>())
				{
					if (thumb)
						list.ThumbUpdate(id);
					else
						list.ImageUpdate(id);
				}
			});
			loader.StartFileProcessing(part, "gallery");
		}
	}
}
