/*
 * Supplies rows for the planet atlas list in three modes: the category list when CurrentGroup is
 * -1, the features of one category otherwise, or matching feature names while a search is active.
 * The atlas comes fresh from the selected planet on every access. UpdateSearchResults switches
 * modes and fills atlasResults. GetItemsCount, GetAtlasItem and SelectItem then read from that
 * list or from the category data. SelectItem passes a global feature index to
 * SolarSystem.SelectPOI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;

/// <summary>
/// Элемент списка атласа.
/// </summary>
public class AtlasItem
{
    /// <summary>
    /// Filled by GetAtlasItem, which always leaves Comment and Icon null and sets IsSelectable to
    /// true.
    /// </summary>
    public string Title;
    public string Comment;
    public bool IsGroup;
    public bool IsSelectable;
    public Texture Icon;
}

/// <summary>
/// Предоставляет данные для отображения в списке атласа.
/// </summary>
public class AtlasProvider
{
    /// <summary>
    /// True whenever the last query passed to UpdateSearchResults was non-empty; while true,
    /// counts, rows and selection come from atlasResults instead of the categories.
    /// </summary>
    private bool searchMode = false;

    #region GROUPING
    /// <summary>
    /// -1 means the category list is shown; any other value is the category whose features are
    /// listed. UpdateSearchResults writes the field directly, so that reset skips the setter's log.
    /// </summary>
    private int _currentGroup = -1;
    private bool _isSearching = false;
    /// <summary>
    /// Global feature indices, as taken by GetFeatureDataByIndex and SelectPOI, of the names that
    /// matched the last query, kept in atlas order.
    /// </summary>
    private List<int> atlasResults = new List<int>();

    public void Init()
    {
    }

    public int CurrentGroup
    {
        set
        {
            Debug.Log("SetCurrentGroup " + value);
            _currentGroup = value;
        }
        get
        {
            return this._currentGroup;
        }
    }

    public bool IsSearching
    {
        get
        {
            return searchMode;
        }
    }

    public string GroupTitle
    {
        get
        {
            return CurrentAtlas.GetCategoryByIndex(CurrentGroup).name;
        }
    }

    #endregion

    public int GetSectionsCount(int tabIndex)
    {
        return 1;
    }

    /// <summary>
    /// Null when there is no SolarSystem instance or no selected planet; GetItemsCount then reports
    /// zero rows.
    /// </summary>
    PlanetAtlas CurrentAtlas
    {
        get
        {
            if (SolarSystem.Instance == null || SolarSystem.Instance.SelectedPlanet == null) return null;
            return SolarSystem.Instance.SelectedPlanet.atlas;
        }
    }

    public int GetItemsCount(int section)
    {
        if (CurrentAtlas == null)
        {
            return 0;
        }

        if (searchMode)
        {
            return atlasResults.Count;
        }

        if (CurrentGroup == -1)
        {
            return CurrentAtlas.CategoriesCount;
        }
        else
        {
            int count = CurrentAtlas.GetItemsCountInCategory(CurrentGroup);
            return count;
        }
    }

    public AtlasItem GetAtlasItem (int section, int index)
    {
        Debug.Log("AtlasProvider.GetAtlasItem searchMode = " + searchMode + " group = " + CurrentGroup);
        AtlasItem item = new AtlasItem();
        if (searchMode)
        {
            item.Title = CurrentAtlas.GetFeatureDataByIndex(atlasResults[index]).name;
            item.Comment = null;
            item.IsGroup = false;
            item.IsSelectable = true;
            item.Icon = null;
        }
        else if (CurrentGroup == -1)
        {
            item.Title = CurrentAtlas.GetCategoryByIndex(index).name;
            item.Comment = null;
            item.IsGroup = true;
            item.IsSelectable = true;
            item.Icon = null;
        }
        else
        {
            item.Title = CurrentAtlas.GetFeatureDataByIndexInCategory(index, CurrentGroup).name;
            item.Comment = null;
            item.IsGroup = false;
            item.IsSelectable = true;
            item.Icon = null;
        }
        return item;
    }

    public void SelectItem(int section, int index)
    {
        Debug.Log("AtlasProvider.SelectItem "+section+"-"+index);
        if (searchMode)
        {
            SolarSystem.Instance.SelectPOI(atlasResults[index]);
        }
        else
        {
            // Converts the row position inside CurrentGroup into the feature's global index, which
            // SelectPOI expects; search results already hold global indices.
            int i = CurrentAtlas.GetItemIndexByIndexInCategory(index, CurrentGroup);
            SolarSystem.Instance.SelectPOI(i);
        }
    }

    /// <summary>
    /// True only on the top-level category list, where a tapped row opens its category instead of
    /// selecting a feature.
    /// </summary>
    public bool ShouldOpenGroup(int section, int index)
    {
        return (CurrentGroup == -1 && !searchMode);
    }

    public void UpdateSearchResults(string str)
    {
        searchMode = !String.IsNullOrEmpty(str);
        Debug.Log("Update search results " + str);
        _currentGroup = -1;
        atlasResults.Clear();

        // The resets above run even for an empty query or a missing atlas, so clearing the search
        // returns to the category list with no stored results.
        if (!searchMode || CurrentAtlas == null) return;

        // Matches the query only at the start of a name or right after whitespace, as a word
        // prefix; Escape makes characters such as '.' literal. Example: 'mar' matches 'Mare
        // Nubium' and 'Sinus Mar' but not 'Lamarck'.
        string regex = @"(\s|^)" + Regex.Escape(str);

        for (int i = 0; i < CurrentAtlas.FeatureDataCount; i++)
        {
            string name = CurrentAtlas.GetFeatureDataByIndex(i).name;
            if (name != null && name.Length > 0 &&
                Regex.IsMatch(name, regex, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
                atlasResults.Add(i);
        }
    }
}
