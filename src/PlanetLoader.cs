/*
 * Builds the scene's bodies and loads a star list, all through static members. LoadPlanets loads
 * shared prefabs, then for each body calls Planet.CreatePlanet, sets shader strings and tuning
 * fields, and calls Init with a parent body, so every parent must be created and initialised
 * before any body that names it. The sun, the major planets and Pluto are stored on
 * SolarSystem.Instance, while moons, comets, dwarfs and Earth satellites are kept only in locals.
 * Earth satellites get their prefab from GetSatelliteObject and their orbit from a TLE table read
 * at the start. StarInfos parses a text file from streaming assets on first access and caches the
 * resulting list.
 */
using UnityEngine;
using System.Collections.Generic;
using Evrerel.Space;

/// <summary>
/// Every member is static, so the lists and the cached star list live on the class and persist
/// between calls.
/// </summary>
public class PlanetLoader
{
	/// <summary>
	/// Within this class the three lists below are only cleared, at the start of LoadPlanets;
	/// nothing here adds to them.
	/// </summary>
	public static List<Vector3> Points = new List<Vector3>();
	public static List<ColorByte> Colors = new List<ColorByte>();
	public static List<float> Sizes = new List<float>();
	
	/// <summary>
	/// Maps 0..255 channel values to Unity's 0..1 range with alpha fixed at 1, e.g. (255,230,46)
	/// becomes (1.0, about 0.902, about 0.180, 1). Values outside 0..255 are passed through
	/// unclamped.
	/// </summary>
	private static Color ToColor(int r, int g, int b)
	{
		return new Color(r/255f, g/255f, b/255f, 1.0f);
	}
	
    /// <summary>
    /// Loads a satellite prefab by its number string, preferring the high-detail asset when asked,
    /// e.g. "25544" with hiResModel true tries "sat25544Hi" and then "sat25544Lo". Returns null if
    /// neither asset exists.
    /// </summary>
    static private Object GetSatelliteObject(string str, bool hiResModel)
    {
        Object prefab = null;
        // With hiResModel false this block is skipped and prefab is still null, so the low-detail
        // load below always runs.
        if (hiResModel)
        {
            prefab = Resources.Load("_ArtificialSatellites/sat" + str + "Hi");
        }
        // Resources.Load yields null for a missing path, which is what lets a missing Hi asset
        // fall back to the Lo one.
        if (prefab == null)
        {
            prefab = Resources.Load("_ArtificialSatellites/sat" + str + "Lo");
        }

        return prefab;
    }
	

	/// <summary>
	/// Creates every body in a fixed order in which each parent (sun, earth, saturn, mars, neptune,
	/// uranus, jupiter, pluto_b) is initialised before its children call Init with it. Calling it
	/// again clears the three lists but creates a fresh set of bodies.
	/// </summary>
	public static void LoadPlanets()
	{
		// Empties the shared lists so a repeated load starts from empty.
		Points.Clear();
		Colors.Clear();
		Sizes.Clear();


		// A missing asset makes the cast yield null, and the next line then throws a
		// NullReferenceException.
		GameObject genericPlanetObject = (GameObject)Resources.Load("_Planets/BasePlanet");
		// The shared prefab is deactivated before any CreatePlanet call below uses it; many bodies
		// reuse this one object.
		genericPlanetObject.SetActive(false);

		// Slot 3 of MeshLods must exist, so the array needs at least four entries for this test
		// not to throw.
		Planet basePlanet = genericPlanetObject.GetComponent<Planet>();
		// The swap is made on the loaded prefab's component before any planet is created from it,
		// and only while slot 3 still holds the mesh named Planet2400.
		if (FeaturesAvailability.UseDetailedPlanetMeshes && basePlanet.MeshLods[3].name == "Planet2400")
			basePlanet.MeshLods[3] = Resources.Load("Models/Planet4096", typeof(Mesh)) as Mesh;


		// Loaded once up front; the satellite blocks below look up their orbits here by the keys
		// "sat10967" through "sat33504".
		var tleOrbits = TleOrbits.GetDefaultOrbits();



		// The sun uses its own prefab rather than the shared one.
		SolarSystem.Instance.sun = Planet.CreatePlanet((GameObject)Resources.Load("_Planets/Sun", typeof(GameObject)));

		// The shader choice depends on the high-performance star flag, while the anaglyph shader
		// below is the same either way.
		SolarSystem.Instance.sun.ShaderString = !FeaturesAvailability.UseHighPerformanceStars ? "Surface/StarsLo" : "Surface/Sun";        
		SolarSystem.Instance.sun.ShaderStringFor3DAnaglyph= "Surface/StarsLo";
		// The null parent makes the sun the root that the planets, dwarfs and comets below take as
		// parent.
		SolarSystem.Instance.sun.Init(null,
		                    "sun",
		                    Evrerel.Space.PrimaryPlanets.sun,
		                    109.0f,
		                    ToColor(255,255,0),
		                    ToColor(255,230,46),
		                    1.0f, 1.0f, true);
		// GameObject.Find with a leading slash searches from the scene root; if that path is
		// absent it returns null and reading transform throws. Only the sun is reparented here.
		SolarSystem.Instance.sun.gameObject.transform.parent = GameObject.Find("/SolarAnimator/planets").transform;
		// Set after Init, so this value replaces whatever Init may have stored.
		SolarSystem.Instance.sun.maxJDPerSecond = 5000.0f;
		
		
		// Earth must exist and be initialised before the moon and all nine satellites, which pass
		// it as parent.
		SolarSystem.Instance.earth = Planet.CreatePlanet(genericPlanetObject);
		
		// note that high-performance, low-usage (OS X, Windows XP (GLSL)) mode does not support earth's glossiness (because there are no enough texture slots)
        SolarSystem.Instance.earth.ShaderString = !FeaturesAvailability.UseEarthGlossShader ? "Surface/PlanetCloudsNight" : "Surface/PlanetBumpCloudsNightGloss";
		SolarSystem.Instance.earth.ShaderStringFor3DAnaglyph = "Surface/PlanetCloudsNight";
		// In every Init call here the second colour is close to half the first, e.g. (22,134,234)
		// and (11,67,117), with integer halves rounded down.
		SolarSystem.Instance.earth.Init(SolarSystem.Instance.sun,
		                    "earth",
		                    Evrerel.Space.PrimaryPlanets.earth,
		                    1.0f,
		                    ToColor(22,134,234),
                            ToColor(11, 67, 117), 40.0f, 0.02f, true);
				                    
		// it helps a bit on overexposure outside
		SolarSystem.Instance.earth.BaseGlobalMultiplier = 2.5f;
		
		// The moon's Init passes earth as parent, so this block must stay after earth's Init.
		SolarSystem.Instance.moon = Planet.CreatePlanet(genericPlanetObject);
		SolarSystem.Instance.moon.ShaderString = "Surface/PlanetBump";
		SolarSystem.Instance.moon.Init(SolarSystem.Instance.earth,
		                    "moon",
		                    Evrerel.Space.PrimaryPlanets.moon,
		                    0.273f,
		                    ToColor(122,122,122),
                            ToColor(61, 61, 61), 40.0f, 2.0f, true);
		// Each maxJDPerSecond value in this method is assigned after that body's Init.
		SolarSystem.Instance.moon.maxJDPerSecond = 20.0f;
				
				
		// Saturn uses its own prefab and must be initialised before the seven moons that follow
		// name it as parent.
		SolarSystem.Instance.saturn = Planet.CreatePlanet((GameObject)Resources.Load("_Planets/Saturn", typeof(GameObject)));
		SolarSystem.Instance.saturn.Init(SolarSystem.Instance.sun,
		                    "saturn",
		                    Evrerel.Space.PrimaryPlanets.saturn,
		                    9.4492f,
		                    ToColor(222,165,120),
                            ToColor(111, 82, 60), 10.0f, 0.0067f, true);
		// Same value as jupiter's BaseGlobalMultiplier further down.
		SolarSystem.Instance.saturn.BaseGlobalMultiplier = 2.7f;                    
		                    
		// Hyperion loads its own prefab; the other Saturn moons reuse the shared generic one.
		Planet hyperion = Planet.CreatePlanet((GameObject)Resources.Load("_Planets/Hyperion", typeof(GameObject)));
		hyperion.Init(SolarSystem.Instance.saturn,
		                    "hyperion",
		                    Evrerel.Space.SaturnMoons.hyperion,
		                    0.02109375f,
		                    ToColor(140, 111, 84),
                            ToColor(70, 55, 42), 300.0f, 3.5f, true);
		// Each Saturn moon sets its own maxJDPerSecond, ranging here from 0.5 to 40.
		hyperion.maxJDPerSecond = 15.0f;

		// Iapetus, titan, rhea, dione, tethys, enceladus and mimas all follow the same pattern:
		// shared prefab, Init with saturn, then maxJDPerSecond.
		Planet iapetus = Planet.CreatePlanet(genericPlanetObject);
		iapetus.Init(SolarSystem.Instance.saturn,
		                    "iapetus",
		                    Evrerel.Space.SaturnMoons.iapetus,
		                    0.11493749f,
		                    ToColor(151, 147, 143),
                            ToColor(75, 73, 71), 300.0f, 1.7f, true);
		iapetus.maxJDPerSecond = 40.0f;

		Planet titan = Planet.CreatePlanet(genericPlanetObject);
		titan.Init(SolarSystem.Instance.saturn,
		                    "titan",
		                    Evrerel.Space.SaturnMoons.titan,
		                    0.404f, 
		                    ToColor(134,101,60),
                            ToColor(67, 50, 30), 100.0f, 3.5f, true);
		titan.maxJDPerSecond = 10.0f;

		Planet rhea = Planet.CreatePlanet(genericPlanetObject);
		rhea.Init(SolarSystem.Instance.saturn,
		                    "rhea",
		                    Evrerel.Space.SaturnMoons.rhea,
		                    0.11942187f,
		                    ToColor(124, 124, 124),
                            ToColor(62, 62, 62), 300.0f, 7.0f, true);
		rhea.maxJDPerSecond = 3.0f;

		Planet dione = Planet.CreatePlanet(genericPlanetObject);
		dione.Init(SolarSystem.Instance.saturn,
		                    "dione",
		                    Evrerel.Space.SaturnMoons.dione,
		                    0.08776563f,
		                    ToColor(155, 155, 155),
                            ToColor(77, 77, 77), 300.0f, 8.0f, true);
		dione.maxJDPerSecond = 1.0f;


		Planet tethys = Planet.CreatePlanet(genericPlanetObject);
		tethys.Init(SolarSystem.Instance.saturn,
		                    "tethys",
		                    Evrerel.Space.SaturnMoons.tethys,
		                    0.08328125f,
		                    ToColor(105, 104, 104),
                            ToColor(52, 52, 52), 300.0f, 8.0f, true);
		tethys.maxJDPerSecond = 1.0f;

		Planet enceladus = Planet.CreatePlanet(genericPlanetObject);
		enceladus.Init(SolarSystem.Instance.saturn,
		                    "enceladus",
		                    Evrerel.Space.SaturnMoons.enceladus,
		                    0.039390624f,
		                    ToColor(175, 175, 175), 
                            ToColor(87, 87, 87), 300.0f, 8.0f, true);
		enceladus.maxJDPerSecond = 0.5f;

		Planet mimas = Planet.CreatePlanet(genericPlanetObject);
		mimas.Init(SolarSystem.Instance.saturn,
		                    "mimas",
		                    Evrerel.Space.SaturnMoons.mimas,
		                    0.030984376f,
		                    ToColor(111, 111, 111),
                            ToColor(55, 55, 55), 300.0f, 8.0f, true);
		mimas.maxJDPerSecond = 0.5f;

				
		// Mars takes the same bump shader as the moon and is the parent of phobos and deimos
		// below.
		SolarSystem.Instance.mars = Planet.CreatePlanet(genericPlanetObject);
		SolarSystem.Instance.mars.ShaderString = "Surface/PlanetBump";
		SolarSystem.Instance.mars.Init(SolarSystem.Instance.sun,
		                    "mars",
		                    Evrerel.Space.PrimaryPlanets.mars,
		                    0.533f,
		                    ToColor(143,96,88),
                            ToColor(71, 48, 44), 40.0f, 0.017f, true);
		
		// Set after Init, like the other BaseGlobalMultiplier values here.
		SolarSystem.Instance.mars.BaseGlobalMultiplier = 1.3f;

		// Phobos and deimos each load their own prefab rather than the shared one.
		Planet phobos = Planet.CreatePlanet((GameObject)Resources.Load("_Planets/Phobos", typeof(GameObject)));
		phobos.Init(SolarSystem.Instance.mars,
		                    "phobos",
		                    Evrerel.Space.MarsMoons.phobos,
		                    0.001734375f,
		                    ToColor(85, 85, 85),
                            ToColor(42, 42, 42), 2000.0f, 25.0f, true);
		// The smallest maxJDPerSecond among the natural moons in this method.
		phobos.maxJDPerSecond = 0.25f;


		Planet deimos = Planet.CreatePlanet((GameObject)Resources.Load("_Planets/Deimos", typeof(GameObject)));
		deimos.Init(SolarSystem.Instance.mars,
		                    "deimos",
		                    Evrerel.Space.MarsMoons.deimos,
		                    0.0009687499f,
		                    ToColor(178, 151, 116),
                            ToColor(89, 75, 58), 4000.0f, 15.0f, true);
		deimos.maxJDPerSecond = 1.0f;
		
		// Neptune is created here, well before its moons triton, larissa, proteus and nereid near
		// the end, which is allowed because only creation order matters.
		SolarSystem.Instance.neptune = Planet.CreatePlanet(genericPlanetObject);
		SolarSystem.Instance.neptune.Init(SolarSystem.Instance.sun,
		                    "neptune",
		                    Evrerel.Space.PrimaryPlanets.neptune,
		                    3.883f,
		                    ToColor(53,115,214),
                            ToColor(26, 57, 107), 10.0f, 0.0044f, true);
		SolarSystem.Instance.neptune.maxJDPerSecond = 2000.0f;
	
		// Venus sets its cloud fields before Init, unlike the post-Init tuning used for most
		// bodies.
		SolarSystem.Instance.venus = Planet.CreatePlanet(genericPlanetObject);
		SolarSystem.Instance.venus.ShaderString = "Surface/PlanetBumpClouds";

		SolarSystem.Instance.venus.CloudsRotationSpeedFactor = 1.5f;
		// ToColor(50,40,30) gives about (0.196, 0.157, 0.118, 1).
		SolarSystem.Instance.venus.CloudsColor = ToColor(50, 40, 30);
		
		SolarSystem.Instance.venus.Init(SolarSystem.Instance.sun,
		                    "venus",
		                    Evrerel.Space.PrimaryPlanets.venus,
		                    0.9499f,
		                    ToColor(172,110,62),
                            ToColor(86, 55, 31), 40.0f, 0.0181818181818182f, true);
		
		SolarSystem.Instance.venus.maxJDPerSecond = 220.0f;

		
		// Uranus loads its own prefab and is the parent of the five moons that follow.
		SolarSystem.Instance.uranus = Planet.CreatePlanet((GameObject)Resources.Load("_Planets/Uranus", typeof(GameObject)));
		SolarSystem.Instance.uranus.Init(SolarSystem.Instance.sun,
		                    "uranus",
		                    Evrerel.Space.PrimaryPlanets.uranus,
		                    4.007f,
		                    ToColor(125, 162, 170),
                            ToColor(62, 81, 85), 10.0f, 0.0042f, true);
		
		// The ring radius is set after Init, and RealRingsRadius copies it, so both hold 9.72.
		SolarSystem.Instance.uranus.RingsRadius = 9.72f;
		SolarSystem.Instance.uranus.RealRingsRadius = SolarSystem.Instance.uranus.RingsRadius;
		SolarSystem.Instance.uranus.BaseGlobalMultiplier = 1.7f;
		SolarSystem.Instance.uranus.maxJDPerSecond = 2000.0f;

		// Oberon, titania, umbriel, ariel and miranda reuse the shared prefab and take uranus as
		// parent.
		Planet oberon = Planet.CreatePlanet(genericPlanetObject);
		oberon.Init(SolarSystem.Instance.uranus,
		                    "oberon",
		                    Evrerel.Space.UranusMoons.oberon,
		                    0.11896875f,
		                    ToColor(118, 101, 92),
                            ToColor(59, 50, 46), 60.0f, 3.5f, true);
		oberon.maxJDPerSecond = 12.0f;

		Planet titania = Planet.CreatePlanet(genericPlanetObject);
		titania.Init(SolarSystem.Instance.uranus,
		                    "titania",
		                    Evrerel.Space.UranusMoons.titania,
		                    0.123187505f,
		                    ToColor(142, 121, 109),
                            ToColor(71, 60, 54), 60.0f, 3.66f, true);
		titania.maxJDPerSecond = 8.0f;

		Planet umbriel = Planet.CreatePlanet(genericPlanetObject);
		umbriel.Init(SolarSystem.Instance.uranus,
		                    "umbriel",
		                    Evrerel.Space.UranusMoons.umbriel,
		                    0.09135938f,
		                    ToColor(117, 112, 111),
                            ToColor(58, 56, 55), 60.0f, 4.65f, true);
		umbriel.maxJDPerSecond = 3.0f;

		Planet ariel = Planet.CreatePlanet(genericPlanetObject);
		ariel.Init(SolarSystem.Instance.uranus,
		                    "ariel",
		                    Evrerel.Space.UranusMoons.ariel,
		                    0.090453126f,
		                    ToColor(99, 81, 70),
                            ToColor(49, 40, 35), 60.0f, 5.0f, true);
		ariel.maxJDPerSecond = 2.0f;
		
		Planet miranda = Planet.CreatePlanet(genericPlanetObject);
		miranda.Init(SolarSystem.Instance.uranus,
		                    "miranda",
		                    Evrerel.Space.UranusMoons.miranda,
		                    0.03684375f,
		                    ToColor(194, 174, 169),
                            ToColor(97, 87, 84), 60.0f, 5.5f, true);
		miranda.maxJDPerSecond = 1.0f;

				
		// Jupiter is the parent of callisto, ganymede, europa and io below.
		SolarSystem.Instance.jupiter = Planet.CreatePlanet(genericPlanetObject);
		SolarSystem.Instance.jupiter.Init(SolarSystem.Instance.sun,
		                    "jupiter",
		                    Evrerel.Space.PrimaryPlanets.jupiter,
		                    11.209f,
		                    ToColor(118, 116, 104),
                            ToColor(59, 58, 52), 10.0f, 0.009f, true);
		
		
		SolarSystem.Instance.jupiter.BaseGlobalMultiplier = 2.7f;

		// The four Jupiter moons all pass 40.0f as their seventh Init argument.
		Planet callisto = Planet.CreatePlanet(genericPlanetObject);
		callisto.Init(SolarSystem.Instance.jupiter,
		                    "callisto",
		                    Evrerel.Space.JupiterMoons.callisto,
		                    0.37660939f,
		                    ToColor(111, 95, 76),
                            ToColor(55, 47, 38), 40.0f, 1.0f, true);
		callisto.maxJDPerSecond = 15.0f;
		
		Planet ganymede = Planet.CreatePlanet(genericPlanetObject);
		ganymede.Init(SolarSystem.Instance.jupiter,
		                    "ganymede",
		                    Evrerel.Space.JupiterMoons.ganymede,
		                    0.41157812f,
		                    ToColor(116, 103, 92),
                            ToColor(58, 51, 46), 40.0f, 1.5f, true);
		ganymede.maxJDPerSecond = 6.0f;
		
		Planet europa = Planet.CreatePlanet(genericPlanetObject);
		europa.Init(SolarSystem.Instance.jupiter,
		                    "europa",
		                    Evrerel.Space.JupiterMoons.europa,
		                    0.24515624f,
		                    ToColor(184, 174, 152),
                            ToColor(92, 87, 76), 40.0f, 2.0f, true);
		europa.maxJDPerSecond = 3.0f;
		
		Planet io = Planet.CreatePlanet(genericPlanetObject);
		io.Init(SolarSystem.Instance.jupiter,
						"io",
						Evrerel.Space.JupiterMoons.io,
						0.56728125f,
						ToColor(173, 155, 85),
                        ToColor(86, 77, 42), 40.0f, 2.5f, true);
		io.maxJDPerSecond = 1.0f;

		
		// Mercury is the last major planet stored on SolarSystem.Instance before the Pluto group.
		SolarSystem.Instance.mercury = Planet.CreatePlanet(genericPlanetObject);
		SolarSystem.Instance.mercury.Init(SolarSystem.Instance.sun,
		                    "mercury",
		                    Evrerel.Space.PrimaryPlanets.mercury,
		                    0.3829f,
		                    ToColor(160, 142, 86),
                            ToColor(80, 71, 43), 40.0f, 0.02f, true);
		SolarSystem.Instance.mercury.maxJDPerSecond = 50.0f;
		
		// Loaded from the "_Planets/Fake" prefab with a radius of 0.000001f, it takes the
		// primary-planet Pluto data and serves as the shared parent of pluto and charon.
		Planet pluto_b = Planet.CreatePlanet((GameObject)Resources.Load("_Planets/Fake", typeof(GameObject)));
		pluto_b.Init(SolarSystem.Instance.sun,
		                    "pluto_b",
		                    Evrerel.Space.PrimaryPlanets.pluto,
		                    0.000001f,
		                    ToColor(151, 161, 168),
                            ToColor(75, 80, 84), 1.0f, 0.0045714285f, true);
		pluto_b.maxJDPerSecond = 3000.0f;
		
		// Pluto itself takes PlutoSystem data and pluto_b as parent, so pluto_b must be
		// initialised first.
		SolarSystem.Instance.pluto = Planet.CreatePlanet(genericPlanetObject);
		SolarSystem.Instance.pluto.Init(pluto_b,
		                    "pluto",
		                    Evrerel.Space.PlutoSystem.pluto,
		                    0.18f,
		                    ToColor(151, 161, 168),
                            ToColor(75, 80, 84), 8.0f, 1.0f, true);
		SolarSystem.Instance.pluto.maxJDPerSecond = 3.0f;
		
		// Charon is parented to pluto_b, not to pluto, placing both bodies under the same parent.
		Planet charon = Planet.CreatePlanet(genericPlanetObject);
		charon.Init(pluto_b,
		                    "charon",
		                    Evrerel.Space.PlutoSystem.charon,
		                    0.095f,
		                    ToColor(151, 161, 168),
                            ToColor(75, 80, 84), 3.0f, 3.0f, true);
		charon.maxJDPerSecond = 3.0f;

		// Triton reuses the shared prefab; the other three Neptune moons load their own.
		Planet triton = Planet.CreatePlanet(genericPlanetObject);
		triton.Init(SolarSystem.Instance.neptune,
		                    "triton",
		                    Evrerel.Space.NeptuneMoons.triton,
		                    0.2122f,
		                    ToColor(184, 174, 152),
                            ToColor(92, 87, 76), 50.0f, 3.0f, true);
		triton.maxJDPerSecond = 3.0f;


		Planet larissa = Planet.CreatePlanet((GameObject)Resources.Load("_Planets/Larissa", typeof(GameObject)));
		larissa.Init(SolarSystem.Instance.neptune,
		                    "larissa",
		                    Evrerel.Space.NeptuneMoons.larissa,
		                    0.0152f,
		                    ToColor(184, 174, 152),
                            ToColor(92, 87, 76), 50.0f, 6.0f, true);
		larissa.maxJDPerSecond = 0.5f;
		// Larissa and nereid both set minCameraDistanceToPlanet to 5.0 after Init.
		larissa.minCameraDistanceToPlanet = 5.0f;


		Planet proteus = Planet.CreatePlanet((GameObject)Resources.Load("_Planets/Proteus", typeof(GameObject)));
		proteus.Init(SolarSystem.Instance.neptune,
		                    "proteus",
		                    Evrerel.Space.NeptuneMoons.proteus,
		                    0.0329f,
		                    ToColor(184, 174, 152),
                            ToColor(92, 87, 76), 50.0f, 6.0f, true);
		proteus.maxJDPerSecond = 1.0f;

		Planet nereid = Planet.CreatePlanet((GameObject)Resources.Load("_Planets/Nereid", typeof(GameObject)));
		// Nereid passes false as the last Init argument, as do sedna and the four comets; every
		// other body passes true.
		nereid.Init(SolarSystem.Instance.neptune,
		                    "nereid",
		                    Evrerel.Space.NeptuneMoons.nereid,
		                    0.0267f,
		                    ToColor(184, 174, 152),
                            ToColor(92, 87, 76), 50.0f, 1.0f, false);
		nereid.maxJDPerSecond = 3.0f;
		nereid.minCameraDistanceToPlanet = 5.0f;

        // Read once so every satellite block uses the same detail setting.
        bool hiResModel = FeaturesAvailability.UseDetailedSatellitesModels;

		// Each satellite block follows one order: create from the satellite prefab, set the unlit
		// shader before Init, fetch its orbit, Init with earth as parent and a new
		// ArtificialSatelliteObjectMath, then copy the TLE lines and set camera distance and time
		// rate.
		Planet sat10967 = Planet.CreatePlanet(GetSatelliteObject("10967", hiResModel));
		sat10967.ShaderString = "Surface/SolidNoLit";
		var orbit10967 = tleOrbits["sat10967"];
		sat10967.Init(SolarSystem.Instance.earth,
		                    "sat10967",
		                    new ArtificialSatelliteObjectMath(orbit10967),
		                    0.00046875f,
		                    ToColor(115, 184, 245),
                            ToColor(11, 67, 117), 40.0f, 40.0f, true);
		// getTLEStrings writes into the planet's tle1 and tle2 fields through ref parameters.
		orbit10967.getTLEStrings(ref sat10967.tle1, ref sat10967.tle2);
		sat10967.minCameraDistanceToPlanet = 4.0f;
		// Every satellite uses 0.005 for maxJDPerSecond, lower than any natural body here.
		sat10967.maxJDPerSecond = 0.005f;

		// Same block pattern as sat10967, with a minimum camera distance of 5.0.
		Planet sat15354 = Planet.CreatePlanet(GetSatelliteObject("15354", hiResModel));
		sat15354.ShaderString = "Surface/SolidNoLit";
		var orbit15354 = tleOrbits["sat15354"];
		sat15354.Init(SolarSystem.Instance.earth,
		                    "sat15354",
		                    new ArtificialSatelliteObjectMath(orbit15354),
		                    0.00046875f,
		                    ToColor(115, 184, 245),
                            ToColor(11, 67, 117), 40.0f, 40.0f, true);
		orbit15354.getTLEStrings(ref sat15354.tle1, ref sat15354.tle2);
		sat15354.minCameraDistanceToPlanet = 5.0f;
		sat15354.maxJDPerSecond = 0.005f;
		
		// Same block pattern, with the shortest distance among the 0.00046875-size satellites at
		// 3.0.
		Planet sat20580 = Planet.CreatePlanet(GetSatelliteObject("20580", hiResModel));
		sat20580.ShaderString = "Surface/SolidNoLit";
		var orbit20580 = tleOrbits["sat20580"];
		sat20580.Init(SolarSystem.Instance.earth,
		                    "sat20580",
		                    new ArtificialSatelliteObjectMath(orbit20580),
		                    0.00046875f,
		                    ToColor(115, 184, 245),
                            ToColor(11, 67, 117), 40.0f, 40.0f, true);
		orbit20580.getTLEStrings(ref sat20580.tle1, ref sat20580.tle2);
		sat20580.minCameraDistanceToPlanet = 3.0f;
		sat20580.maxJDPerSecond = 0.005f;
		
		// Its size argument, 0.0046874997f, is ten times the 0.00046875f used by most other
		// satellites, and its minimum camera distance, 1.5, is the lowest of the nine.
		Planet sat25544 = Planet.CreatePlanet(GetSatelliteObject("25544", hiResModel));
		sat25544.ShaderString = "Surface/SolidNoLit";
		var orbit25544 = tleOrbits["sat25544"];
		sat25544.Init(SolarSystem.Instance.earth,
		                    "sat25544",
		                    new ArtificialSatelliteObjectMath(orbit25544),
		                    0.0046874997f,
		                    ToColor(115, 184, 245),
                            ToColor(11, 67, 117), 40.0f, 40.0f, true);
		orbit25544.getTLEStrings(ref sat25544.tle1, ref sat25544.tle2);
        sat25544.minCameraDistanceToPlanet = 1.5f;
		sat25544.maxJDPerSecond = 0.005f;
		
		// Same block pattern, with a minimum camera distance of 6.0.
		Planet sat27386 = Planet.CreatePlanet(GetSatelliteObject("27386", hiResModel));
		sat27386.ShaderString = "Surface/SolidNoLit";
		var orbit27386 = tleOrbits["sat27386"];
		sat27386.Init(SolarSystem.Instance.earth,
		                    "sat27386",
		                    new ArtificialSatelliteObjectMath(orbit27386),
		                    0.00046875f,
		                    ToColor(115, 184, 245),
                            ToColor(11, 67, 117), 40.0f, 40.0f, true);
		orbit27386.getTLEStrings(ref sat27386.tle1, ref sat27386.tle2);
		sat27386.minCameraDistanceToPlanet = 6.0f;
		sat27386.maxJDPerSecond = 0.005f;
		
		// Same block pattern, with a minimum camera distance of 5.0.
		Planet sat27424 = Planet.CreatePlanet(GetSatelliteObject("27424", hiResModel));
		sat27424.ShaderString = "Surface/SolidNoLit";
		var orbit27424 = tleOrbits["sat27424"];
		sat27424.Init(SolarSystem.Instance.earth,
		                    "sat27424",
		                    new ArtificialSatelliteObjectMath(orbit27424),
		                    0.00046875f,
		                    ToColor(115, 184, 245),
                            ToColor(11, 67, 117), 40.0f, 40.0f, true);
		orbit27424.getTLEStrings(ref sat27424.tle1, ref sat27424.tle2);
		sat27424.minCameraDistanceToPlanet = 5.0f;
		sat27424.maxJDPerSecond = 0.005f;
        
		// Same block pattern, with a minimum camera distance of 5.0.
		Planet sat28773 = Planet.CreatePlanet(GetSatelliteObject("28773", hiResModel));
		sat28773.ShaderString = "Surface/SolidNoLit";
		var orbit28773 = tleOrbits["sat28773"];
		sat28773.Init(SolarSystem.Instance.earth,
		                    "sat28773",
		                    new ArtificialSatelliteObjectMath(orbit28773),
		                    0.00046875f,
		                    ToColor(115, 184, 245),
                            ToColor(11, 67, 117), 40.0f, 40.0f, true);
		orbit28773.getTLEStrings(ref sat28773.tle1, ref sat28773.tle2);
		sat28773.minCameraDistanceToPlanet = 5.0f;
		sat28773.maxJDPerSecond =0.005f;
		
		// Its size argument matches deimos's, about double the usual satellite size, and its
		// camera distance of 8.0 is the largest of the nine.
		Planet sat28931 = Planet.CreatePlanet(GetSatelliteObject("28931", hiResModel));
		sat28931.ShaderString = "Surface/SolidNoLit";
		var orbit28931 = tleOrbits["sat28931"];
		sat28931.Init(SolarSystem.Instance.earth,
		                    "sat28931",
		                    new ArtificialSatelliteObjectMath(orbit28931),
		                    0.0009687499f,
		                    ToColor(115, 184, 245),
                            ToColor(11, 67, 117), 40.0f, 40.0f, true);
		orbit28931.getTLEStrings(ref sat28931.tle1, ref sat28931.tle2);
		sat28931.minCameraDistanceToPlanet = 8.0f;
		sat28931.maxJDPerSecond = 0.005f;
		
		// Last satellite block, same pattern, with a minimum camera distance of 5.0.
		Planet sat33504 = Planet.CreatePlanet(GetSatelliteObject("33504", hiResModel));
		sat33504.ShaderString = "Surface/SolidNoLit";
		var orbit33504 = tleOrbits["sat33504"];
		sat33504.Init(SolarSystem.Instance.earth,
		                    "sat33504",
		                    new ArtificialSatelliteObjectMath(orbit33504),
		                    0.00046875f,
		                    ToColor(115, 184, 245),
                            ToColor(11, 67, 117), 40.0f, 40.0f, true);
		orbit33504.getTLEStrings(ref sat33504.tle1, ref sat33504.tle2);
		sat33504.minCameraDistanceToPlanet = 5.0f;
		sat33504.maxJDPerSecond = 0.005f;

		// Dwarf bodies take their data from Dwarfs and have IsDwarfOrAsteroid set after Init.
		Planet ceresPlanet = Planet.CreatePlanet(genericPlanetObject);
		ceresPlanet.Init(SolarSystem.Instance.sun,
		                    "ceres",
		                    Dwarfs.Ceres,
		                    0.076171875f,
		                    ToColor(150, 153, 145),
                            ToColor(75, 76, 72), 40.0f, 0.013f, true);
		ceresPlanet.IsDwarfOrAsteroid = true;

		Planet makemakePlanet = Planet.CreatePlanet(genericPlanetObject);
		makemakePlanet.Init(SolarSystem.Instance.sun,
		                    "makemake",
		                    Dwarfs.Makemake,
		                    0.1328125f,
		                    ToColor(126, 94, 82),
                            ToColor(63, 47, 41), 40.0f, 0.0045714285f, true);
		makemakePlanet.IsDwarfOrAsteroid = true;

		// Haumea and eros load their own prefabs; the other dwarfs reuse the shared one.
		Planet haumeaPlanet = Planet.CreatePlanet((GameObject)Resources.Load("_Planets/Haumea", typeof(GameObject)));
		// Here the second colour is the first divided by 2.0f; Color division scales all four
		// channels, so it becomes about (0.471, 0.471, 0.471, 0.5).
		haumeaPlanet.Init(SolarSystem.Instance.sun,
		                    "haumea",
		                    Dwarfs.Haumea,
		                    0.11875f,
		                    ToColor(240, 240, 240),
                            ToColor(240, 240, 240) / 2.0f, 40.0f, 0.0045714285f, true);
		haumeaPlanet.IsDwarfOrAsteroid = true;


		Planet sednaPlanet = Planet.CreatePlanet(genericPlanetObject);
		sednaPlanet.Init(SolarSystem.Instance.sun,
		                    "sedna",
		                    Dwarfs.Sedna,
		                    0.1328125f,
		                    ToColor(149, 112, 70),
                            ToColor(74, 56, 35), 40.0f, 0.0045714285f, false);
		sednaPlanet.IsDwarfOrAsteroid = true;

		Planet erisPlanet = Planet.CreatePlanet(genericPlanetObject);
		erisPlanet.Init(SolarSystem.Instance.sun,
		                    "eris",
		                    Dwarfs.Eris,
		                    0.1875f,
		                    ToColor(211, 210, 220),
                            ToColor(105, 105, 110), 40.0f, 0.0045714285f, true);
		erisPlanet.IsDwarfOrAsteroid = true;

		// Eros also builds its second colour by dividing, giving roughly (0.186, 0.118, 0.049,
		// 0.5).
		Planet erosPlanet = Planet.CreatePlanet((GameObject)Resources.Load("_Planets/Eros", typeof(GameObject)));
		erosPlanet.Init(SolarSystem.Instance.sun,
		                    "eros",
		                    Dwarfs.Eros,
		                    0.0025468748f,
		                    ToColor(95, 60, 25),
                            ToColor(95, 60, 25) / 2.0f, 40.0f, 0.019f, true);
		erosPlanet.IsDwarfOrAsteroid = true;

		// Each comet loads its own prefab, sets the bump shader before Init, and afterwards scales
		// its two pEm objects and sets a camera distance of 5.0.
		Planet haleBopp = Planet.CreatePlanet((GameObject)Resources.Load("_Planets/CometHalebopp", typeof(GameObject)));
		haleBopp.ShaderString = "Surface/PlanetBump";
		haleBopp.Init(SolarSystem.Instance.sun,
		                    "halebopp",
		                    Comets.HaleBopp,
		                    0.00703125f,
		                    ToColor(140, 140, 160),
                            ToColor(70, 70, 80), 40.0f, 0.0091428571428571f, false);
		// Radius is read only after Init has run, so the emitter scale follows whatever Init left
		// in it; a uniform Vector3 keeps the scale equal on all axes.
		haleBopp.pEm.transform.localScale = new Vector3(haleBopp.Radius, haleBopp.Radius, haleBopp.Radius);
		// The orrery emitter gets the same uniform scale multiplied by MultRadius, e.g. Radius r
		// gives (r, r, r) * MultRadius.
		haleBopp.pEmOrrery.transform.localScale = new Vector3(haleBopp.Radius, haleBopp.Radius, haleBopp.Radius) * haleBopp.MultRadius;
		haleBopp.minCameraDistanceToPlanet = 5.0f;
		
		// Same comet pattern as halebopp, with data from Comets.Borrelly.
		Planet borrelly = Planet.CreatePlanet((GameObject)Resources.Load("_Planets/CometBorrelly", typeof(GameObject)));
		borrelly.ShaderString = "Surface/PlanetBump";
		borrelly.Init(SolarSystem.Instance.sun,
		                    "borrelly",
		                    Comets.Borrelly,
		                    0.00015625f,
		                    ToColor(140, 140, 160),
                            ToColor(70, 70, 80), 40.0f, 0.013499999f, false);
		borrelly.pEm.transform.localScale = new Vector3(borrelly.Radius, borrelly.Radius, borrelly.Radius);
		borrelly.pEmOrrery.transform.localScale = new Vector3(borrelly.Radius, borrelly.Radius, borrelly.Radius) * borrelly.MultRadius;
		borrelly.minCameraDistanceToPlanet = 5.0f;
		
		// Same comet pattern, with data from Comets.Halley.
		Planet halley = Planet.CreatePlanet((GameObject)Resources.Load("_Planets/CometHalley", typeof(GameObject)));
		halley.ShaderString = "Surface/PlanetBump";
		halley.Init(SolarSystem.Instance.sun,
		                    "halley",
		                    Comets.Halley,
		                    0.000859375f,
		                    ToColor(140, 140, 160),
                            ToColor(70, 70, 80), 40.0f, 0.0088f, false);
		halley.pEm.transform.localScale = new Vector3(halley.Radius, halley.Radius, halley.Radius);
		halley.pEmOrrery.transform.localScale = new Vector3(halley.Radius, halley.Radius, halley.Radius) * halley.MultRadius;
		halley.minCameraDistanceToPlanet = 5.0f;

		// Last comet and last body created; same pattern as the three above.
		Planet ikeyaZhang = Planet.CreatePlanet((GameObject)Resources.Load("_Planets/CometIkeyazhang", typeof(GameObject)));
		ikeyaZhang.ShaderString = "Surface/PlanetBump";
		ikeyaZhang.Init(SolarSystem.Instance.sun,
		                    "ikeyazhang",
		                    Comets.IkeyaZhang,
		                    0.00015625f,
		                    ToColor(140, 140, 160),
                            ToColor(70, 70, 80), 40.0f, 0.010057144f, false);
		ikeyaZhang.pEm.transform.localScale = new Vector3(ikeyaZhang.Radius, ikeyaZhang.Radius, ikeyaZhang.Radius);
		ikeyaZhang.pEmOrrery.transform.localScale = new Vector3(ikeyaZhang.Radius, ikeyaZhang.Radius, ikeyaZhang.Radius) * ikeyaZhang.MultRadius;
		ikeyaZhang.minCameraDistanceToPlanet = 5.0f;
	}

    /// <summary>
    /// Null until StarInfos is first read; then holds the parsed list.
    /// </summary>
    private static List<StarInfo> _starInfos;

    /// <summary>
    /// Lazy accessor: the first get parses the file, later gets return the same list instance. If
    /// parsing throws, the field stays null and the next get tries again.
    /// </summary>
    public static List<StarInfo> StarInfos
    {
        get
        {
            return _starInfos ?? (_starInfos = LoadStarInfos());
        }
    }

    /// <summary>
    /// Reads the whole file as bytes, wraps them in a MemoryStream and reads it line by line,
    /// producing one StarInfo per entry.
    /// </summary>
    private static List<StarInfo> LoadStarInfos()
    {
        // The file name is joined onto the streaming assets folder with the platform's path
        // separator.
        string path = System.IO.Path.Combine(Application.streamingAssetsPath, "StarNames.txt");

        // Both using blocks dispose the reader and stream even if parsing throws partway through.
        using (var ms = new System.IO.MemoryStream(Utils.LoadBinaryFromStreamingAssets(path)))
        using (var sr = new System.IO.StreamReader(ms))
        {
            // The file opens with two counts, name lines and coordinate lines. Each star entry
            // holds one of each, so there are as many entries as name lines.
            int nameLinesCount = System.Convert.ToInt32(sr.ReadLine());
            // Read so the reader moves past the second header line before entries begin.
            int coordsLinesCount = System.Convert.ToInt32(sr.ReadLine());

            int linesCount = nameLinesCount;
            var starInfos = new List<StarInfo>(linesCount);
            // Numbers are parsed in the invariant culture, as the file writes them, whatever the
            // device locale.
            System.Globalization.NumberFormatInfo provider = System.Globalization.CultureInfo.InvariantCulture.NumberFormat;

            for (int i = 0; i < linesCount; i++)
            {
                // The name line is read and discarded; star names are built from the loop index
                // instead.
                sr.ReadLine();

                // Splits on single spaces and expects at least four fields: x, y, z, then a size.
                // Fewer fields throw IndexOutOfRangeException, an empty field from doubled spaces
                // throws FormatException, and reading past the end gives null and throws on Split.
                string[] coordsStr = sr.ReadLine().Split(' ');
                Vector3 position = Vector3.zero;
                position.x = System.Convert.ToSingle(coordsStr[0], provider);
                position.y = System.Convert.ToSingle(coordsStr[1], provider);
                position.z = System.Convert.ToSingle(coordsStr[2], provider);
                // The fourth field is kept as a per-star size and passed through unchanged.
                float planetsSize = System.Convert.ToSingle(coordsStr[3], provider);

                // The raw coordinates are multiplied by 10, then by GalaLabelToScreenCoef, and the
                // result goes through GalaToScreen; e.g. (1, 2, 3) first becomes (10, 20, 30)
                // before the coefficient applies.
                position = Evrerel.Space.AstroConstants.GalaToScreen * (Evrerel.Space.AstroConstants.GalaLabelToScreenCoef * (position * 10.0f));

                // Names run "star0", "star1" and so on in file order, so a star's name depends on
                // its position in the file.
                starInfos.Add(new StarInfo("star" + i.ToString(), position, planetsSize));
            }

            // The list was pre-sized to the entry count, so no regrowth occurs while adding.
            return starInfos;
        }
    }
}
