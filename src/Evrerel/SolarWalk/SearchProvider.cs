using System;
using System.Collections.Generic;
using System.Linq;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// The search index: each entry's category (in SolarWalkUI's order: Solar, Satellites, Stars,
	/// Movies, Bookmarks; scenes go with the satellites, whose route opens them), id, shown name and
	/// keywords. Entries that are not searchable are listed but can't be picked.
	/// </summary>
	public class SearchProvider
	{
		public const int Solar = 0, Satellites = 1, Stars = 2, Movies = 3, Bookmarks = 4;

		public class Entry
		{
			public int category;
			public string id;
			public string name;
			public string[] keywords;
			public bool searchable;
		}

		readonly List<Entry> _entries = new List<Entry>();

		void Add(int category, string id, string name, bool searchable, IEnumerable<string> keywords = null)
		{
			_entries.Add(new Entry { category = category, id = id, name = name, searchable = searchable, keywords = (keywords ?? new string[0]).ToArray() });
		}

		public void AddSolarObject(string name, List<string> moonsOrNull, bool searchable)
		{
			Add(Solar, name, Localization.Localize(name), searchable);
			foreach (var moon in moonsOrNull ?? new List<string>())
				Add(Solar, moon, Localization.Localize(moon), searchable);
		}

		public void AddSatellite(string name, bool searchable) { Add(Satellites, name, Localization.Localize(name), searchable); }
		public void AddComet(string name, bool searchable) { Add(Solar, name, Localization.Localize(name), searchable); }
		public void AddDwarf(string name, bool searchable) { Add(Solar, name, Localization.Localize(name), searchable); }
		public void AddStar(string name, bool searchable) { Add(Stars, name, Localization.Localize(name), searchable); }
		public void AddMovie(MovieItem item) { Add(Movies, item.movieStringID, item.movieTitle, true); }
		public void AddScene(SceneItem item) { Add(Satellites, item.sceneStringID, item.sceneTitle, true); }
		public void AddBookmark(BookmarkItem item) { Add(Bookmarks, item.Id, item.Name, true, item.Keywords); }

		/// <summary>
		/// The entries with a word of the name, or a keyword, that starts with text (any case), by
		/// category; an empty text lists everything.
		/// </summary>
		public List<Entry> Search(string text)
		{
			text = text.Trim();
			return _entries.Where(e => text.Length == 0 || e.name.Split(' ', '-').Concat(e.keywords).Any(w => w.StartsWith(text, StringComparison.OrdinalIgnoreCase)) || e.name.StartsWith(text, StringComparison.OrdinalIgnoreCase))
				.OrderBy(e => e.category).ToList();
		}
	}
}
