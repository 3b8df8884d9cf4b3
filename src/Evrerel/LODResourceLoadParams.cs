using UnityEngine;

namespace Evrerel
{
	/// <summary>
	/// Holds the prefix, paths and URIs a loader uses for one resource. Every property is null
	/// until it is set.
	/// </summary>
	public class LODResourceLoadParams
	{
		public LODResourceLoadParams()
		{
		}
		
		public string ServerPrefix {get;set;}
		
		public string UnityResourcePath {get;set;}
		
		//really path in url
		public string StreamingAssetsAssetBundlePath {get;set;}
		//really path in url
		public string StreamingAssetsFilePath {get;set;}
		
		//really path in url
		public string ServerAssetBundleUri {get;set;}
		//really path in url
		public string ServerFileUri {get;set;}
		
		public string DownloadAssetBundlePath {get;set;}
		public string DownloadFilePath {get;set;}
		
		//really path in url
		public string LocalAssetBundlePath {get;set;}
		//really path in url
		public string LocalFilePath {get;set;}
	}
}
