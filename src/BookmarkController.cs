/*
 * Builds a fixed list of localized bookmarks; each item looks up its name, icon texture and
 * keyword list from its id when constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using UnityEngine;

public class BookmarkItem {
    public BookmarkItem(string id) {
        Id = id;
        Name = Localization.Localize(id);
        // Tries the @2 icon when the pixel scale is 2 or more, then the plain one; Icon can still
        // be null.
        Icon = LoadIcon(GetIconSuffix()) ?? LoadIcon(string.Empty);
        Keywords = Localization.Localize(id + "_keywords").Split(KEYWORDS_SEPARATOR, StringSplitOptions.None).Select(x => TranslateKeyWord(x)).ToArray(); ;
    }

    public string Id { get; private set; }
    public string Name { get; private set; }
    public Texture Icon { get; private set; }
    public IEnumerable<string> Keywords { get; private set; }

    private string GetIconSuffix() { return Utils.PixelScale(1) >= 2.0f ? "@2" : string.Empty; }

    private string TranslateKeyWord(string keyword) {
        // Keywords come from splitting the id_keywords text on ", "; one like "%abc%" loses its
        // first and last characters and "abc" is localized.
        return keyword.StartsWith("%") ? Localization.Localize(keyword.Substring(1, keyword.Length - 2)) : keyword;
    }

    private Texture LoadIcon(string suffix) { return Resources.Load<Texture>(string.Format("Textures/Interface/Search/Bookmarks/{0}{1}", Id, suffix)); }
    


    private static readonly string[] KEYWORDS_SEPARATOR = new string[] { ", " };

}
public class BookmarkProvider {
    public BookmarkProvider() {
        // Indices 1 to 18 with {0:000} give ids bookmark001 through bookmark018.
        Bookmarks = Enumerable.Range(1, NUM_BOOKMARKS).Select(index => new BookmarkItem(string.Format("bookmark{0:000}", index))).ToArray();
    }

    public IEnumerable<BookmarkItem> Bookmarks { get; private set; }



    private const int NUM_BOOKMARKS = 18;    
}
