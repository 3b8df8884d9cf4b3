// The main scene's prefabs and assets, built as their callers look them up (shared/gaps/core.md §5).
using UnityEngine;

namespace Start
{
	public static partial class Prefabs
	{
		static readonly string[] Bodies = { "Sun", "Saturn", "Hyperion", "Phobos", "Deimos", "Uranus", "Fake", "Larissa", "Proteus", "Nereid", "Haumea", "Eros" };
		static readonly string[] Comets = { "CometHalebopp", "CometBorrelly", "CometHalley", "CometIkeyazhang" };
		static readonly string[] Satellites = { "10967", "15354", "20580", "25544", "27386", "27424", "28773", "28931", "33504" };

		static void RegisterMain()
		{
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
			Resources.RegisterPrefab("HUD/PlanetHUD", Hud);
			Resources.RegisterPrefab("HUD/ASatHUD", Hud);
			Resources.RegisterPrefab("RealAtmosphere", go =>
			{
				Shell(go, "AtmFromSpace").AddComponent<AtmosphereFromSpace>();
				Shell(go, "GroundFromSpace").AddComponent<GroundFromSpace>();
			});
			Resources.RegisterPrefab("_Labels/StarLabels", go => go.AddComponent<StarLabels>());
			Resources.RegisterPrefab("_Labels/StarLabel", go =>
			{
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
				for (int i = 0; i < 6; i++)
					Shell(go, "face" + i);
			});
			Resources.RegisterPrefab("StereoInfo", go =>
			{
				go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("GUI/Text Shader"));
				go.AddComponent<TextMesh>();
			});
			Resources.RegisterPrefab("_FakeGlow/FakeGlow1", go => Drawn(go));
			Resources.RegisterPrefab("_FakeGlow/FakeGlow2", go => Drawn(go));
			Resources.RegisterPrefab("Prefabs/Licensing/GooglePlay", go => go.AddComponent<GooglePlay>());
			Resources.RegisterPrefab("Prefabs/Flurry", go => go.AddComponent<SolarFlurry>());
			foreach (var name in new[] { "SearchButton", "StoreButton", "MenuButton", "TargetButton", "InfoButton", "CloseButton", "BuyButton" })
				Resources.RegisterPrefab("Prefabs/Interface/Buttons/" + name, go =>
				{
					MainScene.Child(go, "icon").AddComponent<Evrerel.Interface.Sprite>();
					go.AddComponent<Evrerel.Interface.Button>().DesignSize = new Vector2(44f, 44f);
				});
			Resources.RegisterPrefab("Prefabs/Interface/DynamicLabel", go => Label(go, "TargetButton", "InfoButton"));
			Resources.RegisterPrefab("Prefabs/Interface/BuyHD", go => Label(go, "CloseButton", "BuyButton"));
			Resources.RegisterPrefab("Prefabs/Interface/MenuView", go =>
			{
				go.AddComponent<Evrerel.SolarWalk.MenuView>().Anchor = new[] { Evrerel.Interface.Control.anchor.MIN_SIDE, Evrerel.Interface.Control.anchor.BOTH_SIDE };
				Button<Evrerel.Interface.Button>(go, "ViewModeButton", 0);
				Button<Evrerel.Interface.Button>(go, "DisplayModeButton", 1);
				Button<Evrerel.Interface.CheckBox>(go, "SoundCheckBox", 2);
				Button<Evrerel.Interface.CheckBox>(go, "MusicCheckBox", 3);
				Button<Evrerel.Interface.Button>(go, "HelpButton", 4);
				MainScene.Child(go, "HelpView").AddComponent<Evrerel.Interface.WebView>();
			});
			Resources.RegisterPrefab("Prefabs/Interface/AlertOk", go => Alert(go, false));
			Resources.RegisterPrefab("Prefabs/Interface/AlertOkCancel", go => Alert(go, true));
			foreach (var name in new[] { "mainInterface", "spinner" })
				Resources.Register("Textures/Interface/" + name, () => new Texture2D(64, 64));
		}

		// A child drawn with its own material.
		static GameObject Shell(GameObject parent, string name)
		{
			return Drawn(MainScene.Child(parent, name));
		}

		static GameObject Drawn(GameObject go)
		{
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Diffuse"));
			return go;
		}

		// A text button, the row-th from the top of its panel.
		static T Button<T>(GameObject parent, string name, int row) where T : Evrerel.Interface.Button
		{
			var button = MainScene.Child(parent, name);
			MainScene.Child(button, "text").AddComponent<Evrerel.Interface.SpriteText>();
			var control = button.AddComponent<T>();
			control.Anchor = new[] { Evrerel.Interface.Control.anchor.BOTH_SIDE, Evrerel.Interface.Control.anchor.MAX_SIDE };
			control.DesignSize = new Vector2(0f, 44f);
			control.BorderMax = new Vector2(0f, 10f + 50f * row);
			return control;
		}

		static void Alert(GameObject go, bool cancel)
		{
			go.AddComponent<Evrerel.SolarWalk.AlertView>();
			MainScene.Child(go, "Title").AddComponent<Evrerel.Interface.SpriteText>();
			MainScene.Child(go, "Text").AddComponent<Evrerel.Interface.SpriteText>();
			Button<Evrerel.Interface.Button>(go, "OkButton", 2);
			if (cancel)
				Button<Evrerel.Interface.Button>(go, "CancelButton", 3);
		}

		// The object label: a "caption" button with its "text", a "background", and the buttons
		// either side.
		static void Label(GameObject go, string left, string right)
		{
			var caption = MainScene.Child(go, "caption");
			MainScene.Child(caption, "text").AddComponent<Evrerel.Interface.SpriteText>();
			caption.AddComponent<Evrerel.Interface.Button>();
			MainScene.Child(go, "background").AddComponent<Evrerel.Interface.Sprite9>();
			var label = go.AddComponent<DynamicLabel>();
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
			Shell(tilt, "Surface").AddComponent<SphereCollider>().radius = 1f;
			if (rings)
				Shell(tilt, "Rings");
			MainScene.Child(go, "Line").AddComponent<GLLine>();
			return planet;
		}

		// A comet: a body with its coma ("smoke") and tail emitters, for the true-scale and the
		// orrery view, and the tail size by camera distance.
		static void Comet(GameObject go)
		{
			var comet = Body(go, false);
			comet.smoke = MainScene.Child(go, "smoke");
			comet.tail = MainScene.Child(go, "tail");
			comet.smokeOrrery = MainScene.Child(go, "smokeOrrery");
			comet.tailOrrery = MainScene.Child(go, "tailOrrery");
			comet.pEm = comet.smoke.AddComponent<ParticleEmitter>();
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
			go.AddComponent<HudObject>();
			var target = MainScene.Child(go, "target");
			target.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Transparent"));
			var caption = MainScene.Child(target, "caption");
			caption.AddComponent<MeshRenderer>().material = new Material(Shader.Find("GUI/Text Shader"));
			caption.AddComponent<TextMesh>().fontSize = 10;
		}
	}
}
