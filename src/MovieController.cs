/*
 * Builds localized movie entries with titles, descriptions and icons; the provider creates them
 * once in its constructor and returns them by index, or null outside the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

    public class MovieItem
    {
        public MovieItem()
        {
        }

        public void Init(int identificator)
        {
            movieID = identificator;
            // Ids are padded to two digits, e.g. 3 gives "Movie03", used as both the localization
            // key and the texture name.
            movieStringID = String.Format("Movie{0:00}", movieID);
            movieTitle = Localization.Localize(movieStringID, "store");
            movieShortDescription = Localization.Localize(movieStringID + "_len", "store");
            movieIcon = UnityEngine.Resources.Load("Textures/Interface/Movies/" + movieStringID + (Utils.PixelScale(1) >= 2.0f ? "@2x" : string.Empty)) as Texture;
        }

        public int movieID;
        public string movieStringID;
        public string movieTitle;
        public string movieShortDescription;
        public Texture movieIcon;
    }

    public class MovieProvider
    {
        public MovieProvider()
        {
            // The loop uses <=, so movieCount 8 yields nine items with ids 0 through 8.
            for (int i = 0; i <= movieCount; ++i)
            {
                var movieObject = new MovieItem();
                movieObject.Init(i);
                movieItems.Add(movieObject);
            }
        }

        public MovieItem GetMovieItem(int index)
        {
            if (index < 0 || index >= movieItems.Count)
                return null;
            return movieItems[index];
        }

        private int movieCount = 8;
        private List<MovieItem> movieItems = new List<MovieItem>();
    }
