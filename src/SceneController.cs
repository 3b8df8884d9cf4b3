/*
 * Builds localized scene entries, each with a title, short and detailed descriptions and an icon;
 * the provider creates six in its constructor and returns them by index, or null when out of
 * range.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;


    public class SceneItem
    {
        public SceneItem()
        {
        }

        public void Init(int identificator)
        {
            sceneID = identificator;
            // Scene 4 becomes "Scene04", the key for the title, the _desc and _detail_desc texts,
            // and the texture file.
            sceneStringID = String.Format("Scene{0:00}", sceneID);
            sceneTitle = Localization.Localize(sceneStringID, "store");
            sceneShortDescription = Localization.Localize(sceneStringID + "_desc", "store");
            sceneDescription = Localization.Localize(sceneStringID + "_detail_desc", "store");
            // Screens scaled 2x or more load the @2x texture; the as cast leaves sceneIcon null if
            // nothing loads or the asset is not a Texture.
            sceneIcon = UnityEngine.Resources.Load("Textures/Interface/Scenes/" + sceneStringID + (Utils.PixelScale(1) >= 2.0 ? "@2x" : string.Empty)) as Texture;
        }

        public int sceneID;
        public string sceneStringID;
        public string sceneTitle;
        public string sceneShortDescription;
        public string sceneDescription;
        public Texture sceneIcon;
    }

    public class SceneProvider
    {
        public SceneProvider()
        {
            // Strict < makes ids 0 through 5, so each sceneID equals its list index.
            for (int i = 0; i < sceneCount; ++i)
            {
                SceneItem sceneObject = new SceneItem();
                sceneObject.Init(i);
                sceneItems.Add(sceneObject);
            }
        }

        public SceneItem GetSceneItem(int index)
        {
            if (index < 0 || index >= sceneItems.Count)
                return null;
            return sceneItems[index];
        }
        private int sceneCount = 6;
        private List<SceneItem> sceneItems = new List<SceneItem>();
    }
