// The search panel and the planet interiors' prefabs, built as SearchView and PlanetInterior look them up.
using UnityEngine;

namespace Start
{
	public static partial class Prefabs
	{
		static readonly string[] Interiors = { "sun", "mercury", "venus", "earth", "moon", "mars", "jupiter", "saturn", "uranus", "neptune", "pluto" };

		static void RegisterSearch()
		{
			foreach (var name in Interiors)
				Resources.RegisterPrefab("PlanetSection/" + name + "/dissection", go => Dissection(go, char.ToUpper(name[0]) + name.Substring(1)));
			Resources.RegisterPrefab("Prefabs/Interface/SearchView", go =>
			{
				go.AddComponent<Evrerel.SolarWalk.SearchView>().Anchor = new[] { Evrerel.Interface.Control.anchor.MIN_SIDE, Evrerel.Interface.Control.anchor.BOTH_SIDE };
				MainScene.Child(go, "List").AddComponent<Evrerel.SolarWalk.SearchList>().Anchor = new[] { Evrerel.Interface.Control.anchor.BOTH_SIDE, Evrerel.Interface.Control.anchor.BOTH_SIDE };
			});
		}

		// The cut-away model: the shell "<Name>" (its "Outer" material takes the planet's), the
		// wedge "<Name>_Outer_Sector" that "Default Take" shrinks away, and the layers it uncovers.
		static void Dissection(GameObject go, string name)
		{
			Shell(go, name).renderer.materials = new[] { new Material(Shader.Find("Diffuse")) { name = name + "_Outer" } };
			Shell(go, name + "_Outer_Sector");
			foreach (var layer in new[] { "Crust", "Mantle", "Core" })
				Shell(go, name + "_" + layer);
			var clip = new AnimationClip { name = PlanetInterior._interiorAnimationName };
			foreach (var axis in new[] { "x", "y", "z" })
				clip.SetCurve(name + "_Outer_Sector", typeof(Transform), "m_LocalScale." + axis, AnimationCurve.EaseInOut(0f, 1f, 1f, 0f));
			go.AddComponent<Animation>().clip = clip;
		}
	}
}
