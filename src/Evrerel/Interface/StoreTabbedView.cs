using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
/// <summary>
/// A row of tab buttons over the tabs' pages. AddTab clones the hidden "TabButton" template into
/// "TabBar", where the buttons share the width equally. Selecting a tab shows its page, dims the
/// other titles and raises TabSelectionChanged; the first tab added is selected.
/// </summary>
public class StoreTabbedView : Control
{
	public event Action<int> TabSelectionChanged;

	readonly List<Button> _tabs = new List<Button>();
	readonly List<GameObject> _pages = new List<GameObject>();
	Control _bar;
	Button _template;

	public override void Awake()
	{
		base.Awake();
		_bar = GetChild<Control>("TabBar");
		_template = GetChild<Button>("TabButton");
	}

	public void AddTab(string title, GameObject page)
	{
		var tab = ((GameObject)Instantiate(_template.gameObject)).GetComponent<Button>();
		tab.transform.parent = _bar.transform;
		tab.gameObject.SetActive(true);
		tab.GetChild<SpriteText>("Title").Text = title;
		int index = _tabs.Count;
		tab.OnButtonClick = b =>
		{
			Audio.PlayClick();
			SelectTab(index);
		};
		_tabs.Add(tab);
		page.transform.parent = transform;
		_pages.Add(page);
		// The first tab starts selected, the ones after it dimmed.
		if (index == 0)
			SelectTab(0);
		else
			tab.GetChild<SpriteText>("Title").alpha = 0.5f;
	}

	// An index outside the tabs (an entry shown in no tab) leaves the selection as it is.
	public void SelectTab(int index)
	{
		if (index < 0 || index >= _tabs.Count)
			return;
		for (int i = 0; i < _tabs.Count; i++)
		{
			_tabs[i].GetChild<SpriteText>("Title").alpha = i == index ? 1f : 0.5f;
			_pages[i].SetActive(_pages[i] == _pages[index]);
		}
		if (TabSelectionChanged != null)
			TabSelectionChanged(index);
	}

	public override void OnLayout()
	{
		float width = get_size(true).x / Mathf.Max(1, _tabs.Count);
		for (int i = 0; i < _tabs.Count; i++)
		{
			_tabs[i].Anchor[0] = anchor.MIN_SIDE;
			_tabs[i].BorderMin.x = i * width;
			_tabs[i].DesignSize.x = width;
		}
	}
}
}
