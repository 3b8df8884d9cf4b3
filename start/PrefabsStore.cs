// The store's prefabs (the store view, its pages, tabs, descriptions and item cells) and the nag
// screen, built as the store code looks them up: named children, components and inspector fields.
using Evrerel.Interface;
using UnityEngine;
using Sprite = Evrerel.Interface.Sprite;
using A = Evrerel.Interface.Control.anchor;

namespace Start
{
	public static partial class Prefabs
	{
		const string Store = "Prefabs/Interface/Store/";
		const string Nag = "Prefabs/Interface/NagScreen/";
		/// <summary>
		/// BarHeight is the height of every navigation bar built by Bar, and the views that sit
		/// under such a bar set their top border (BorderMax.y) to it. TabHeight is the height of
		/// the tab bar and its tab button, and a StorePage keeps the same amount clear at its top.
		/// </summary>
		const float BarHeight = 44, TabHeight = 40;

		/// <summary>
		/// Each registration pairs a prefab path with a builder that fills the given GameObject
		/// with components and named children.
		/// </summary>
		public static void RegisterStore()
		{
			Resources.RegisterPrefab(Store + "StoreView", go =>
			{
				Fill(go.AddComponent<StoreView>());
				// The store view's bar gets a restore button but no share button.
				Bar(go, "StoreBar", true, false);
			});
			// The banner page keeps its top 40 units (TabHeight) clear, the height of the TabBar
			// that StoreTabbedView anchors to its top.
			Resources.RegisterPrefab(Store + "StorePage", go => Fill(go.AddComponent<StorePageWithBanner>()).BorderMax.y = TabHeight);
			Resources.RegisterPrefab(Store + "StorePageSimple", go => Fill(go.AddComponent<StorePage>()));
			Resources.RegisterPrefab(Store + "StoreTabbedView", go =>
			{
				// The tabbed view leaves BarHeight (44 units) free at its top but adds no bar of
				// its own.
				Fill(go.AddComponent<StoreTabbedView>()).BorderMax.y = BarHeight;
				var bar = Add<Control>(go, "TabBar", 0, TabHeight, A.BOTH_SIDE, A.MAX_SIDE);
				// The bar holds a single left-aligned TabButton with a Title, and it is
				// deactivated, so the prefab itself shows no tab.
				var tab = Add<Button>(bar.gameObject, "TabButton", 0, TabHeight, A.MIN_SIDE);
				Add<SpriteText>(tab.gameObject, "Title", 100, 24);
				tab.gameObject.SetActive(false);
			});
			Resources.RegisterPrefab(Store + "StoreDescriptionView", go => Description(go, false));
			Resources.RegisterPrefab(Store + "StoreDescriptionViewSimple", go => Description(go, true));
			// StoreItem puts the entry parts, with a title, straight on its root component rather
			// than on a child view.
			Resources.RegisterPrefab(Store + "StoreItem", go => Entry(go.AddComponent<StoreDescriptionViewBase>(), true));
			// The entries' pictures: blank placeholders.
			Resources.RegisterFolder("Textures/Store", path => new Texture2D(128, 128) { name = path });

			Resources.RegisterPrefab(Nag + "NagScreen", go =>
			{
				Fill(go.AddComponent<NagScreen>());
				Bar(go, "NavigationBar", true, false);
				// The list stretches over the screen minus 44 units at the top for the navigation
				// bar and 80 at the bottom. Those 80 units are the height of the button row
				// anchored to the bottom just below.
				var list = Fill(Add<NagList>(go, "NagList", 0, 0));
				list.BorderMax.y = BarHeight;
				list.BorderMin.y = 80;
				var buttons = Add<NagListItemWithButtons>(go, "NagListItemWithButtons", 0, 80, A.BOTH_SIDE, A.MIN_SIDE);
				buttons.Part1 = Add<Control>(buttons.gameObject, "Part1", 0, 80, A.MIN_SIDE, A.BOTH_SIDE);
				// Each button is stored in two fields, so Part2 and Button1 are the same
				// component, and so are Part3 and Button2.
				buttons.Part2 = buttons.Button1 = Add<Button>(buttons.gameObject, "Button1", 0, 40, A.MIN_SIDE);
				buttons.Part3 = buttons.Button2 = Add<Button>(buttons.gameObject, "Button2", 0, 40, A.MIN_SIDE);
				Add<SpriteText>(buttons.Button1.gameObject, "label", 80, 24);
				Add<SpriteText>(buttons.Button2.gameObject, "label", 80, 24);
			});
			Resources.RegisterPrefab(Nag + "NagListItemWithCheckmarks", go =>
			{
				var row = go.AddComponent<NagListItemWithCheckmarks>();
				// The row stretches across and hangs from the top. Its three parts are zero-sized,
				// left-anchored and stretched vertically.
				row.Anchor = new[] { A.BOTH_SIDE, A.MAX_SIDE };
				row.Part1 = Add<Control>(go, "Part1", 0, 0, A.MIN_SIDE, A.BOTH_SIDE);
				row.Part2 = Add<Control>(go, "Part2", 0, 0, A.MIN_SIDE, A.BOTH_SIDE);
				row.Part3 = Add<Control>(go, "Part3", 0, 0, A.MIN_SIDE, A.BOTH_SIDE);
				row.Icon = Add<Sprite>(row.Part1.gameObject, "Icon", 32, 32, A.MIN_SIDE);
				// The icon's UV size is set to 32, the same as its 32 by 32 design size.
				row.Icon.uv_width = row.Icon.uv_height = 32;
				row.Title = Add<SpriteText>(row.Part1.gameObject, "Title", 160, 24);
				row.CheckMark1 = Add<Sprite>(row.Part2.gameObject, "CheckMark1", 24, 24);
				row.CheckMark2 = Add<Sprite>(row.Part3.gameObject, "CheckMark2", 24, 24);
			});
		}

		// The description layouts: a bar with title and back button (and share in the one-tab
		// layout) over the entry's description and its remove button.
		static void Description(GameObject go, bool simple)
		{
			Fill(go.AddComponent<Control>());
			// Only the simple layout's bar gets a share button, and no description bar gets a
			// restore button.
			var bar = Bar(go, "DescriptionBar", false, simple);
			// Add's last argument picks the component that is actually added, one of the two
			// description view types. It is returned typed as Control, and the casts below rely on
			// that component's real type.
			var view = Fill(Add<Control>(go, "DescriptionView", 0, 0, A.BOTH_SIDE, A.BOTH_SIDE, simple ? typeof(StoreDescriptionViewSimple) : typeof(StoreDescriptionViewBase)));
			view.BorderMax.y = BarHeight;
			Entry((StoreDescriptionViewBase)view, simple);
			Add<SpriteText>(view.gameObject, "Description", 300, 200);
			var remove = Add<Button>(view.gameObject, "RemoveButton", 80, 32, A.MAX_SIDE, A.MIN_SIDE);
			Add<SpriteText>(remove.gameObject, "Text", 0, 24, A.BOTH_SIDE);
			if (simple)
				((StoreDescriptionViewSimple)view).shareButton = bar.GetComponentInChildren<Button>();
		}

		// The parts of a store entry's view: icon, title, bubble, crossed base price and action button.
		static void Entry(StoreDescriptionViewBase view, bool title)
		{
			// Only the horizontal anchor is changed to stretch. The vertical one stays as set
			// before, which for the description layouts is the stretch from Fill.
			view.Anchor = new[] { A.BOTH_SIDE, view.Anchor[1] };
			var icon = Add<CroppedSprite>(view.gameObject, "Icon", 56, 56, A.MIN_SIDE);
			Add<Sprite>(icon.gameObject, "Sprite", 0, 0, A.BOTH_SIDE, A.BOTH_SIDE);
			// When a title is shown, it starts 64 units from the left, past the 56-unit icon.
			if (title)
				Add<SpriteText>(view.gameObject, "Title", 200, 24, A.MIN_SIDE).BorderMin.x = 64;
			Add<SpriteText>(view.gameObject, "Bubble", 60, 20, A.MIN_SIDE, A.MAX_SIDE);
			var crossed = Add<CrossedText>(view.gameObject, "BasePrice", 60, 20, A.MAX_SIDE, A.MAX_SIDE);
			Add<SpriteText>(crossed.gameObject, "Text", 0, 20, A.BOTH_SIDE);
			Add<Sprite>(crossed.gameObject, "Line", 60, 2);
			var button = Add<StoreActionButton>(view.gameObject, "ActionButton", 80, 32, A.MAX_SIDE);
			Add<SpriteText>(button.gameObject, "Text", 0, 24, A.BOTH_SIDE);
			Add<Sprite9>(button.gameObject, "Border", 0, 0, A.BOTH_SIDE, A.BOTH_SIDE);
			Add<Sprite>(button.gameObject, "Icon", 24, 24, A.MAX_SIDE);
		}

		// A navigation bar across the top with a title, a back button and optional restore/share buttons.
		static NavigationBar Bar(GameObject parent, string name, bool restore, bool share)
		{
			var bar = Add<NavigationBar>(parent, name, 0, BarHeight, A.BOTH_SIDE, A.MAX_SIDE);
			Add<SpriteText>(bar.gameObject, "Title", 200, 30);
			Add<Button>(bar.gameObject, "BackButton", 60, 32, A.MIN_SIDE);
			if (restore)
			{
				var button = Add<Button>(bar.gameObject, "RestoreButton", 80, 32, A.MAX_SIDE);
				Add<SpriteText>(button.gameObject, "normal", 80, 32);
				// The restore button carries two labels, and the "pressed" one starts hidden.
				Add<SpriteText>(button.gameObject, "pressed", 80, 32).gameObject.SetActive(false);
			}
			if (share)
				Add<Button>(bar.gameObject, "ShareButton", 60, 32, A.MAX_SIDE);
			return bar;
		}

		/// <summary>
		/// Fill stretches the control on both axes and returns it, so a caller can set a border in
		/// the same expression.
		/// </summary>
		static T Fill<T>(T c) where T : Control
		{
			c.Anchor = new[] { A.BOTH_SIDE, A.BOTH_SIDE };
			return c;
		}

		/// <summary>
		/// Add takes the child called name from MainScene.Child, adds a component of the given type
		/// (or of T when type is null), centres it unless anchors are given, and sets its design
		/// size to w by h. The type passed must be a T, or the cast throws.
		/// </summary>
		static T Add<T>(GameObject parent, string name, float w, float h, A x = A.CENTER, A y = A.CENTER, System.Type type = null) where T : Control
		{
			var c = (T)MainScene.Child(parent, name).AddComponent(type ?? typeof(T));
			c.Anchor = new[] { x, y };
			c.DesignSize = new Vector2(w, h);
			return c;
		}
	}
}
