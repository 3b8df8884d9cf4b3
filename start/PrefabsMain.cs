// The main scene's prefabs and assets that Resources.Load returns, with what their callers look up.
using UnityEngine;

namespace Start
{
	public static partial class Prefabs
	{
		/// <summary>
		/// Each name is registered under "_Planets/"; only Saturn and Uranus get rings.
		/// </summary>
		static readonly string[] Bodies = { "Sun", "Saturn", "Hyperion", "Phobos", "Deimos", "Uranus", "Fake", "Larissa", "Proteus", "Nereid", "Haumea", "Eros" };
		static readonly string[] Comets = { "CometHalebopp", "CometBorrelly", "CometHalley", "CometIkeyazhang" };
		/// <summary>
		/// Used only as path parts, as in "_ArtificialSatellites/sat" + id + "Lo".
		/// </summary>
		static readonly string[] Satellites = { "10967", "15354", "20580", "25544", "27386", "27424", "28773", "28931", "33504" };

		static void RegisterMain()
		{
			// The generic body, without rings.
			Resources.RegisterPrefab("_Planets/BasePlanet", go => Body(go, false));
			foreach (var name in Bodies)
				Resources.RegisterPrefab("_Planets/" + name, go => Body(go, name == "Saturn" || name == "Uranus"));
			foreach (var name in Comets)
				Resources.RegisterPrefab("_Planets/" + name, Comet);
			foreach (var id in Satellites)
				Resources.RegisterPrefab("_ArtificialSatellites/sat" + id + "Lo", go => Body(go, false).IsArtificialSatellite = true);
			// The bodies' surface textures: blank placeholders.
			Resources.RegisterFolder("PlantetTextures", path => new Texture2D(4, 4) { name = path });
			// The detailed sphere that the loader swaps in for the bodies' finest level of detail.
			Resources.Register("Models/Planet4096", () => new Mesh { name = "Planet4096" });
			// Both HUD paths build the same mark.
			Resources.RegisterPrefab("HUD/PlanetHUD", Hud);
			Resources.RegisterPrefab("HUD/ASatHUD", Hud);
			Resources.RegisterPrefab("RealAtmosphere", go =>
			{
				// Each shell is a drawn child with its own material, carrying its atmosphere part.
				Shell(go, "AtmFromSpace").AddComponent<AtmosphereFromSpace>();
				Shell(go, "GroundFromSpace").AddComponent<GroundFromSpace>();
			});
			Resources.RegisterPrefab("_Labels/StarLabels", go =>
			{
				var labels = go.AddComponent<StarLabels>();
				labels.timeForAnimation = 2f;
				labels.animationSpeed = 2f;
				labels.visibilityRadius = 0.05f;
				labels.alphaHideLimit = 0.1f;
				labels.cameraSpeedLimit = 0.5f;
				labels.alphaSpeedDown = 2f;
				labels.alphaSpeedUp = 1f;
			});
			Resources.RegisterPrefab("_Labels/StarLabel", go =>
			{
				// The text child also gets Shell's mesh filter and Diffuse renderer beside its
				// TextMesh.
				Shell(go, "StarLabelText").AddComponent<TextMesh>().fontSize = 12;
				Shell(go, "StarLabelLines").AddComponent<ConstSprite>();
				go.AddComponent<StarLabel>();
			});
			Resources.RegisterPrefab("GalaxyModel", go =>
			{
				go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Transparent"));
				go.AddComponent<GalaxyModel>();
			});
			// The sky box: six faces.
			Resources.RegisterPrefab("Gala", go =>
			{
				// Children face0 to face5.
				for (int i = 0; i < 6; i++)
					Shell(go, "face" + i);
			});
			Resources.RegisterPrefab("StereoInfo", go =>
			{
				go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("GUI/Text Shader"));
				go.AddComponent<TextMesh>();
			});
			// The glow prefabs are drawn on their root object itself, not in a child.
			Resources.RegisterPrefab("_FakeGlow/FakeGlow1", go => Drawn(go));
			Resources.RegisterPrefab("_FakeGlow/FakeGlow2", go => Drawn(go));
			Resources.RegisterPrefab("Prefabs/Licensing/GooglePlay", go => go.AddComponent<GooglePlay>());
			Resources.RegisterPrefab("Prefabs/Flurry", go => go.AddComponent<SolarFlurry>());
			// Each button prefab gets an icon, a normal and a pressed look, and a 44×44 Button.
			foreach (var name in new[] { "SearchButton", "StoreButton", "MenuButton", "TargetButton", "InfoButton", "CloseButton", "BuyButton" })
				Resources.RegisterPrefab("Prefabs/Interface/Buttons/" + name, go =>
				{
					MainScene.Child(go, "icon").AddComponent<Evrerel.Interface.Sprite>().colorTag = "button";
					// The button's looks, shown in turn while it is up and pressed.
					foreach (var state in new[] { "normal", "pressed" })
					{
						var look = MainScene.Child(go, state).AddComponent<Evrerel.Interface.Sprite9>();
						look.Anchor = new[] { Evrerel.Interface.Control.anchor.BOTH_SIDE, Evrerel.Interface.Control.anchor.BOTH_SIDE };
						look.colorTag = "button";
						// Only the normal look starts active.
						look.gameObject.SetActive(state == "normal");
					}
					go.AddComponent<Evrerel.Interface.Button>().DesignSize = new Vector2(44f, 44f);
				});
			// The dynamic label sits at the bottom edge with Target and Info buttons; BuyHD sits
			// at the top with Close and Buy.
			Resources.RegisterPrefab("Prefabs/Interface/DynamicLabel", go => Label(go, "TargetButton", "InfoButton", Evrerel.Interface.Control.anchor.MIN_SIDE));
			Resources.RegisterPrefab("Prefabs/Interface/BuyHD", go => Label(go, "CloseButton", "BuyButton", Evrerel.Interface.Control.anchor.MAX_SIDE));
			Resources.RegisterPrefab("Prefabs/Interface/MenuView", go =>
			{
				// The menu runs the full height along the left edge.
				go.AddComponent<Evrerel.SolarWalk.MenuView>().Anchor = new[] { Evrerel.Interface.Control.anchor.MIN_SIDE, Evrerel.Interface.Control.anchor.BOTH_SIDE };
				Button<Evrerel.Interface.Button>(go, "ViewModeButton", 0);
				Button<Evrerel.Interface.Button>(go, "DisplayModeButton", 1);
				Button<Evrerel.Interface.CheckBox>(go, "SoundCheckBox", 2);
				Button<Evrerel.Interface.CheckBox>(go, "MusicCheckBox", 3);
				Button<Evrerel.Interface.Button>(go, "HelpButton", 4);
				// The about page takes the menu's place.
				MainScene.Child(go, "HelpView").AddComponent<Evrerel.Interface.WebView>().Anchor = new[] { Evrerel.Interface.Control.anchor.BOTH_SIDE, Evrerel.Interface.Control.anchor.BOTH_SIDE };
				// Share keeps row 5; the help page is not a row.
				Button<Evrerel.Interface.Button>(go, "ShareButton", 5);
				Button<Evrerel.Interface.CheckBox>(go, "MirroringCheckBox", 6);
			});
			Resources.RegisterPrefab("Prefabs/Interface/AlertOk", go => Alert(go, false));
			Resources.RegisterPrefab("Prefabs/Interface/AlertOkCancel", go => Alert(go, true));
			// Blank 64×64 textures for the interface atlas and the spinner.
			foreach (var name in new[] { "mainInterface", "spinner" })
				Resources.Register("Textures/Interface/" + name, () => new Texture2D(64, 64));
		}

		// A child drawn with its own material.
		static GameObject Shell(GameObject parent, string name)
		{
			// A named child made drawable.
			return Drawn(MainScene.Child(parent, name));
		}

		static GameObject Drawn(GameObject go)
		{
			// The mesh filter has no mesh; each call makes a new Diffuse material, so no two
			// objects share one.
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Diffuse"));
			return go;
		}

		/// <summary>
		/// Only these names get a caption; OK and Cancel buttons keep their text empty.
		/// </summary>
		static readonly System.Collections.Generic.Dictionary<string, string> Captions = new System.Collections.Generic.Dictionary<string, string>
		{
			{ "ViewModeButton", "View mode" }, { "DisplayModeButton", "Display mode" }, { "SoundCheckBox", "Sound" },
			{ "MusicCheckBox", "Music" }, { "HelpButton", "Help" }, { "ShareButton", "Share" },
			{ "MirroringCheckBox", "Mirroring" }
		};

		// A text button, the row-th from the top of its panel, with its caption.
		static T Button<T>(GameObject parent, string name, int row) where T : Evrerel.Interface.Button
		{
			var button = MainScene.Child(parent, name);
			var text = MainScene.Child(button, "text").AddComponent<Evrerel.Interface.SpriteText>();
			text.colorTag = "text";
			string caption;
			if (Captions.TryGetValue(name, out caption))
				text.Text = caption;
			var control = button.AddComponent<T>();
			control.Anchor = new[] { Evrerel.Interface.Control.anchor.BOTH_SIDE, Evrerel.Interface.Control.anchor.MAX_SIDE };
			control.DesignSize = new Vector2(0f, 44f);
			// Row r starts 10 + 50r units from the top: row 0 at 10, row 3 at 160, so the 44-high
			// rows are 6 units apart.
			control.BorderMax = new Vector2(0f, 10f + 50f * row);
			return control;
		}

		// An alert in the screen's centre: the title and text rows, then the buttons.
		static void Alert(GameObject go, bool cancel)
		{
			// The last row ends at 10 + 50·2 + 44 = 154 for OK alone and 204 with Cancel in row 3;
			// 214 and 264 leave 60 units below either.
			go.AddComponent<Evrerel.SolarWalk.AlertView>().DesignSize = new Vector2(300f, cancel ? 264f : 214f);
			for (int row = 0; row < 2; row++)
			{
				// Title is row 0 and Text row 1, with the same spacing as the buttons, which
				// follow in rows 2 and 3.
				var text = MainScene.Child(go, row == 0 ? "Title" : "Text").AddComponent<Evrerel.Interface.SpriteText>();
				text.Anchor = new[] { Evrerel.Interface.Control.anchor.BOTH_SIDE, Evrerel.Interface.Control.anchor.MAX_SIDE };
				text.DesignSize = new Vector2(0f, 44f);
				text.BorderMax = new Vector2(0f, 10f + 50f * row);
				text.colorTag = "text";
			}
			Button<Evrerel.Interface.Button>(go, "OkButton", 2);
			if (cancel)
				Button<Evrerel.Interface.Button>(go, "CancelButton", 3);
		}

		// The object label, centred on the screen's bottom or top edge: a "caption" button with its
		// "text", a "background", and the buttons either side.
		static void Label(GameObject go, string left, string right, Evrerel.Interface.Control.anchor edge)
		{
			var fill = new[] { Evrerel.Interface.Control.anchor.BOTH_SIDE, Evrerel.Interface.Control.anchor.BOTH_SIDE };
			var caption = MainScene.Child(go, "caption");
			MainScene.Child(caption, "text").AddComponent<Evrerel.Interface.SpriteText>().colorTag = "text";
			// Caption and background both fill the label, with the caption button on top of the
			// same area.
			caption.AddComponent<Evrerel.Interface.Button>().Anchor = fill;
			var background = MainScene.Child(go, "background").AddComponent<Evrerel.Interface.Sprite9>();
			background.Anchor = fill;
			background.colorTag = "button";
			var label = go.AddComponent<DynamicLabel>();
			// Centred across, held to the given edge, 44 high.
			label.Anchor = new[] { Evrerel.Interface.Control.anchor.CENTER, edge };
			label.DesignSize = new Vector2(0f, 44f);
			// Names of the button prefabs registered above.
			label.LeftButtonPrefab = left;
			label.RightButtonPrefab = right;
		}

		// A body: Planet with its LOD meshes, "Tilt/Surface" (mesh and sphere collider), optional
		// "Tilt/Rings", and the orbit "Line".
		static Planet Body(GameObject go, bool rings)
		{
			var planet = go.AddComponent<Planet>();
			planet.MeshLods = new Mesh[4];
			for (int i = 0; i < planet.MeshLods.Length; i++)
				planet.MeshLods[i] = new Mesh { name = i == 3 ? "Planet2400" : "Planet" + i };
			var tilt = MainScene.Child(go, "Tilt");
			// The surface gets a unit sphere collider; rings, when asked for, are a second drawn
			// child of Tilt.
			Shell(tilt, "Surface").AddComponent<SphereCollider>().radius = 1f;
			if (rings)
				Shell(tilt, "Rings");
			// The orbit line sits beside Tilt, not under it.
			MainScene.Child(go, "Line").AddComponent<GLLine>();
			return planet;
		}

		// A comet: a body with its coma ("smoke") and tail emitters, for the true-scale and the
		// orrery view, and the tail size by camera distance.
		static void Comet(GameObject go)
		{
			// A comet is a ringless body with four plain children for its emitters.
			var comet = Body(go, false);
			comet.smoke = MainScene.Child(go, "smoke");
			comet.tail = MainScene.Child(go, "tail");
			comet.smokeOrrery = MainScene.Child(go, "smokeOrrery");
			comet.tailOrrery = MainScene.Child(go, "tailOrrery");
			comet.pEm = comet.smoke.AddComponent<ParticleEmitter>();
			// Only the true-scale coma gets a particle renderer.
			comet.pRen = comet.smoke.AddComponent<ParticleRenderer>();
			comet.pEmTail = comet.tail.AddComponent<ParticleEmitter>();
			comet.pEmOrrery = comet.smokeOrrery.AddComponent<ParticleEmitter>();
			comet.pEmTailOrrery = comet.tailOrrery.AddComponent<ParticleEmitter>();
			comet.tailD = new[] { 1f, 1000f };
			comet.tailV = new[] { 1f, 100f };
		}

		// The HUD mark of a body: "target" with its "caption" text.
		static void Hud(GameObject go)
		{
			// The mark's script is on the root; the caption hangs under "target", so it moves with
			// it.
			go.AddComponent<HudObject>();
			var target = MainScene.Child(go, "target");
			target.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Transparent"));
			var caption = MainScene.Child(target, "caption");
			caption.AddComponent<MeshRenderer>().material = new Material(Shader.Find("GUI/Text Shader"));
			caption.AddComponent<TextMesh>().fontSize = 10;
		}
	}
}
