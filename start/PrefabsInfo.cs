// The host's part of the engine: the info panel prefab and the gallery materials.
using UnityEngine;
using Evrerel.Interface;
using Evrerel.SolarWalk;

namespace Start
{
	public static partial class Prefabs
	{
		/// <summary>
		/// Height of the facts block; added to the 44-unit bar it gives the 164-unit top border of
		/// the grid and the atlas.
		/// </summary>
		const float FactsHeight = 120;

		public static void RegisterInfo()
		{
			// Two plain materials, told apart by their names and shaders.
			Resources.Register("Materials/SimpleColored", () => new Material(Shader.Find("Unlit/Texture")) { name = "SimpleColored" });
			Resources.Register("Materials/SimpleColoredAlpha", () => new Material(Shader.Find("Unlit/Transparent")) { name = "SimpleColoredAlpha" });
			Resources.RegisterPrefab("Prefabs/Interface/InfoView", go =>
			{
				var view = go.AddComponent<InfoView>();
				view.Anchor = new[] { Control.anchor.BOTH_SIDE, Control.anchor.BOTH_SIDE };
				// The bar spans the width at the top edge, 44 units high.
				var bar = InfoAdd<NavigationBar>(go, "InfoBar", Control.anchor.BOTH_SIDE, Control.anchor.MAX_SIDE);
				bar.DesignSize.y = 44;
				InfoAdd<SpriteText>(bar.gameObject, "Title", Control.anchor.CENTER, Control.anchor.CENTER);
				// Back sits at the left; Atlas and Interior both anchor right, and Interior's
				// 60-unit right border puts it just left of the 60-wide Atlas button.
				InfoAdd<Button>(bar.gameObject, "BackButton", Control.anchor.MIN_SIDE, Control.anchor.BOTH_SIDE).DesignSize.x = 60;
				InfoAdd<Button>(bar.gameObject, "AtlasButton", Control.anchor.MAX_SIDE, Control.anchor.BOTH_SIDE).DesignSize.x = 60;
				var interior = InfoAdd<Button>(bar.gameObject, "InteriorButton", Control.anchor.MAX_SIDE, Control.anchor.BOTH_SIDE);
				interior.DesignSize.x = 60;
				interior.BorderMax.x = 60;
				// The figures: a row each, under the bar and above the thumbnails.
				var facts = InfoAdd<SpriteText>(go, "Facts", Control.anchor.BOTH_SIDE, Control.anchor.MAX_SIDE);
				facts.DesignSize.y = FactsHeight;
				// A 44-unit top border puts the facts just under the bar.
				facts.BorderMax.y = 44;
				var strip = InfoAdd<GalleryHList>(go, "GalleryStrip", Control.anchor.BOTH_SIDE, Control.anchor.MIN_SIDE);
				strip.Horizontal = true;
				// Thumbnail height plus 8, so a row of thumbnails fits with a margin.
				strip.DesignSize.y = InfoProvider.ThumbSize.y + 8;
				strip.clippingPanel = MainScene.Child(strip.gameObject, "Clip");
				var grid = InfoAdd<GalleryVList>(go, "GalleryGrid", Control.anchor.BOTH_SIDE, Control.anchor.BOTH_SIDE);
				// 44 + 120 = 164: the grid starts under the bar and the facts.
				grid.BorderMax.y = 44 + FactsHeight;
				grid.clippingPanel = MainScene.Child(grid.gameObject, "Clip");
				var atlas = InfoAdd<AtlasList>(go, "AtlasList", Control.anchor.BOTH_SIDE, Control.anchor.BOTH_SIDE);
				atlas.BorderMax.y = 44 + FactsHeight;
				// A full-size holder whose list fills it and pages sideways.
				var holder = InfoAdd<Control>(go, "BigGallery", Control.anchor.BOTH_SIDE, Control.anchor.BOTH_SIDE);
				var big = InfoAdd<BigGalleryList>(holder.gameObject, "BigGalleryList", Control.anchor.BOTH_SIDE, Control.anchor.BOTH_SIDE);
				big.Horizontal = true;
				big.Paging = true;
			});
		}

		static T InfoAdd<T>(GameObject parent, string name, Control.anchor x, Control.anchor y) where T : Control
		{
			// Each call makes a new named child with a T control and its two anchors.
			var c = MainScene.Child(parent, name).AddComponent<T>();
			c.Anchor = new[] { x, y };
			return c;
		}
	}
}
