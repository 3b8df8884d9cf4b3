/*
 * Supplies the info-panel data for a standalone scene: a cached title localized from sceneName
 * plus "_object", one facts identifier, and no parent, atlas, figures kind or key values.
 */
using UnityEngine;

namespace Evrerel.SolarWalk
{
	public class SceneInfoObject : MonoBehaviour, IInfoObject
	{
		public string sceneName = string.Empty;
		public string objectName = string.Empty;
		
		public string objectTag {
			// sceneName needs at least one character, as Substring(0,1) throws on an empty string;
			// "Moon" gives "moon", re-capitalized to "Moon" for the facts identifier.
			get { return sceneName.Substring(0,1).ToLower() + sceneName.Substring(1); }
		}

		public string Title { 
			get 
			{
				if (title == null)
				{
					title = Localization.Localize(sceneName + "_object");
				}
				return title;
			}
			// The assigned value is dropped; setting only clears the cache so the next read
			// localizes again.
			set { title = null; }
		}
		
		public string ParentName {
			get { return string.Empty; }
		}
		
		public bool AtlasAvailability { 
			get { return false; }
		}

		private string Capitalize(string s)
		{
			return s.Substring(0, 1).ToUpper() + s.Substring(1);
		}

		public string[] GetFactsIdentifiers()
		{
			return new string[]{Capitalize(objectTag)};
		}
		
		public string GetFiguresKind()
		{
			return string.Empty;
		}
		
		public string GetValueForKey(string key)
		{
			return null;
		}
		
		public string galleryTag {
			get { return Capitalize(objectName); }
		}
		
		private string title;
	}
}
