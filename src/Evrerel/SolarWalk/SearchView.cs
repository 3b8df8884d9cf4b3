using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// The search panel: what is typed while it is open filters searchProvider's entries, which its
	/// SearchList child shows by category; a tap on a row reports it to SolarWalkUI.
	/// </summary>
	public class SearchView : Panel
	{
		public SearchProvider searchProvider = new SearchProvider();
		string _text = "";
		List<SearchProvider.Entry> _results;

		public string Text
		{
			get { return _text; }
			set
			{
				_text = value;
				_results = null;
				var list = GetComponentInChildren<SearchList>();
				if (list != null)
					list.ResetContent();
			}
		}

		public List<SearchProvider.Entry> Results
		{
			get { return _results ?? (_results = searchProvider.Search(_text)); }
		}

		public void Select(int index)
		{
			var entry = Results[index];
			if (entry.searchable)
				SolarWalkUI.Instance.OnSearchViewItemSelected(entry.category, entry.id);
		}

		// Each opening starts a new search.
		public override void WillOpen()
		{
			base.WillOpen();
			Text = "";
		}

		void Update()
		{
			if (!IsOpen())
				return;
			foreach (char c in Input.inputString)
				Text = c != '\b' ? _text + c : _text.Substring(0, System.Math.Max(0, _text.Length - 1));
		}
	}

	/// <summary>
	/// The rows of the search panel, one name per row.
	/// </summary>
	public class SearchList : ListControl
	{
		public float rowHeight = 40f;

		SearchView View
		{
			get { return GetComponentInParent<SearchView>(); }
		}

		public override int ItemCount(int section) { return View.Results.Count; }
		public override float GetItemSpace(int section, int index) { return rowHeight; }
		public override void OnItemClick(int section, int index) { View.Select(index); }

		public override Control CreateItem(int section, int index)
		{
			var row = new GameObject("Row").AddComponent<SpriteText>();
			row.Anchor[0] = anchor.BOTH_SIDE;
			row.colorTag = "text";
			row.Text = View.Results[index].name;
			Utils.ColorizeRecursively(row.transform, Styles.Instance.ColorByKey);
			return row;
		}
	}
}
