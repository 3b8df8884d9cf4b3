/*
 * Builds and holds the point sets for stars, the Milky Way, a galaxy fog, two asteroid belts and
 * two Kuiper belts, plus a HUD set taken from PlanetLoader. Star and galaxy points are read from
 * binary files in streaming assets, then reshaped and scaled. Fog and belt points are generated
 * from the shared SolarSystem.rnd generator. Each Load method fills a GLPointsData's arrays,
 * assigns parameters from a Config built in the constructor, calls UpdateVBO and appends the set
 * to AllPoints1 or AllPoints2. ApplyMaterials sets materials only on sets already loaded.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using Platform;


public class PointsManager
{
	/// <summary>
	/// Holds one GLPointsParams per layer; the constructor takes them from GetSettings, which
	/// builds them through GetPointSettings.
	/// </summary>
	struct Config {
		public GLPointsParams GalaParams;
		public GLPointsParams GalaxyFogParams;
		public GLPointsParams StarParams;
		public GLPointsParams AsteroidParams;
		public GLPointsParams KuiperParams;
		public GLPointsParams HudParams;

		static Config GetPointSettings()
		{
			Config res = new Config();
			
			// In every set below, the first, second and fourth arguments are multiplied by
			// pixelScale, while the third and fifth are fixed values.
			float pixelScale = Utils.PixelScale(1);

			res.GalaParams = new GLPointsParams(4.0f * pixelScale, 128.0f * pixelScale, 10.0f, 8.0f * pixelScale, 0.4e-12f);
			res.GalaxyFogParams = new GLPointsParams(8.0f * pixelScale, 2.0f * 128.0f * pixelScale, 10.0f, 32.0f * pixelScale, 0.8e-12f);

			res.StarParams = new GLPointsParams(5.0f * pixelScale, 32.0f * pixelScale, Evrerel.Space.AstroConstants.GalaStarToScreenCoef, 8.0f * pixelScale, 0.2e-12f);
			res.HudParams = new GLPointsParams(5.0f * pixelScale, 32.0f * pixelScale, 1.0f, 8.0f * pixelScale, 2.0e7f);
			
			res.AsteroidParams = new GLPointsParams(2.0f * pixelScale, 6.0f * pixelScale, 10.0f, 2.0f * pixelScale, 4.0e7f);
			res.KuiperParams = new GLPointsParams(2.0f * pixelScale, 6.0f * pixelScale, 10.0f, 2.0f * pixelScale, 4.0e7f);
			return res;
		}

		static Config GetSettingsSimple()
		{
			Config res = new Config();
			res.StarParams = new GLPointsParams(0.0f, 32.0f, 1.0f, 4.0f, 1.0f);

			return res;
		}

		public static Config GetSettings()
		{
		    return GetPointSettings();
		}
	}

	Config _config;
	public GLPointsData starsPointsData;
	public GLPointsData hudPointsData;
	public GLPointsData galaxyFogPointsData;
	public GLPointsData galaxyPointsData;

	public GLPointsData asteroidPointsData1;
	public GLPointsData asteroidPointsData2;
	
	public GLPointsData kuiperPointsData1;
	public GLPointsData kuiperPointsData2;


	/// <summary>
	/// AllPoints1 receives the star, galaxy and fog sets, and AllPoints2 the HUD, asteroid and
	/// Kuiper sets. Each Load call appends, so calling one twice leaves both the earlier and the
	/// new set in the list.
	/// </summary>
	public List<GLPointsData> AllPoints1 = new List<GLPointsData>();
	public List<GLPointsData> AllPoints2 = new List<GLPointsData>();
	
	public PointsManager()
	{
		_config = Config.GetSettings();
	}

	/// <summary>
	/// Reshapes galaxy points in place: sizes grow as points near GalaxyModel.SunPos, points close
	/// to the sun are pushed away from the galactic plane, positions shrink by 1e-10 and alpha
	/// drops to 80 percent.
	/// </summary>
	static void HiperbolateMilkyWayParticles(ref GLPointsData galact)
	{
		for(int i = 0; i < galact.Points.Length; i++){
			Vector3 glactPos = galact.Points[i];		
			Vector3 glactPosRotated = Quaternion.Inverse(Evrerel.Space.AstroConstants.GalaxyRotation) * glactPos;

			// Distance is taken before the 1e-10 scaling, in units of 7e14, and the 1e-5 floor
			// keeps the size division finite. A point 3.5e14 away gives 0.5, so its size doubles.
			float glaDist = (glactPos - GalaxyModel.SunPos).magnitude / 7.0e14f;
			glaDist = Math.Max(glaDist, 0.00001f);
			
			galact.Sizes[i] = galact.Sizes[i] / glaDist;
			
			// In the galaxy frame y keeps its sign and becomes the larger of |y| and |y| /
			// max(glaDist*190, 0.4). At glaDist 0.002 the divisor clamps to 0.4 and |y| grows 2.5
			// times; at 0.01 it is 1.9 and y is unchanged.
			glactPosRotated.y = glactPosRotated.y / Mathf.Abs(glactPosRotated.y) * Mathf.Max(Mathf.Abs(glactPosRotated.y), Mathf.Abs(glactPosRotated.y) / Mathf.Max(glaDist * 190.0f, 0.4f));
			glactPos = Evrerel.Space.AstroConstants.GalaxyRotation * glactPosRotated;
			
			galact.Points[i] = glactPos;
			galact.Points[i] = galact.Points[i] * 0.0000000001f;
			
			ColorByte color = galact.Colors[i];
			// The byte cast truncates, so alpha 255 becomes 204.
			color.a = (byte)(0.8f * color.a);
			galact.Colors[i] = color;
		}
		galact.Points[galact.Points.Length - 1] = new Vector3(0.0f, 0.0f, 0.0f);
	}

	static void ScaleStarParticles(ref GLPointsData star, float scale)
	{
		for(int i = 0; i < star.Points.Length; i++){
			star.Points[i] = star.Points[i] * scale;
		}
	}
	
	/// <summary>
	/// Reads a little-endian Int32 count, then that many records of seven floats (x, y, z, r, g, b,
	/// size), 28 bytes each. Positions are scaled before rotation and colors get alpha 1. The set
	/// carries GalaParams and Active false until the caller overrides them.
	/// </summary>
	GLPointsData LoadBinaryPoints(string name, Quaternion rotation, float scale)
	{
		GLPointsData pd = new GLPointsData();
		
		string path = Path.Combine(Application.streamingAssetsPath, name);
		using (var ms = new MemoryStream(Utils.LoadBinaryFromStreamingAssets(path))) {
			var reader = new BinaryReader(ms);
			int pointCount = reader.ReadInt32();

			pd.Points = new Vector3[pointCount];
			pd.Colors = new ColorByte[pointCount];
			pd.Sizes = new float[pointCount];

			for(int i = 0; i < pointCount; i++){
				float x = reader.ReadSingle();
				float y = reader.ReadSingle();
				float z = reader.ReadSingle();
				float r = reader.ReadSingle();
				float g = reader.ReadSingle();
				float b = reader.ReadSingle();

				pd.Points[i] = rotation * (new Vector3(x, y, z) * scale);
				pd.Colors[i] = new ColorByte(r, g, b, 1);

				pd.Sizes[i] = reader.ReadSingle();
			}
		}
        // The first point gets a fully transparent color, replacing what the file held for it.
        pd.Colors[0] = new ColorByte(0, 0, 0, 0);

		pd.Params = _config.GalaParams;
		pd.Active = false;

		return pd;
	}

	/// <summary>
	/// Draws from SolarSystem.rnd, so each call yields a different belt that depends on the
	/// generator's prior use.
	/// </summary>
	private GLPointsData GenerateAsteroidPoints()
	{
		GLPointsData asteroids = new GLPointsData();
		asteroids.Points = new Vector3[350];
		asteroids.Colors = new ColorByte[350];
		asteroids.Sizes = new float[350];
		
		float beltRadius = Evrerel.Space.AstroConstants.AsteroidBeltRadius;
		float beltHeight = beltRadius / 4.0f;
		
		for(int i = 0; i < 350; i++){
			
			float ang = (float)SolarSystem.rnd.NextDouble() * 2 * Mathf.PI;
			float height = (float)SolarSystem.rnd.NextDouble() - 0.5f;
			float side = ((float)SolarSystem.rnd.NextDouble() - 0.5f) * 2.1f;
			
			// With h in [-0.5, 0.5), 8*h^3 lies in [-1, 1), so radius spans R plus or minus R/4
			// and bunches near R. h = 0.25 gives 0.125, so radius is R * 1.03125.
			float radius = beltRadius + (8.0f * (height * height * height)) * beltHeight;
			
			// Height is beltHeight*(0.25 - h²)*side, so the belt is thickest at its middle radius
			// and thins to zero at both edges, at most 0.2625 beltHeight.
			asteroids.Points[i] = new Vector3(radius * Mathf.Cos(ang), beltHeight * (0.25f - Mathf.Abs(height * height)) * side, radius * Mathf.Sin(ang));
			
			// Gray spans 0.3 to 0.55 and sizes span 50 to 550.
			float gray = ((float)SolarSystem.rnd.NextDouble()) / 4.0f + 0.3f;
			asteroids.Colors[i] = new ColorByte(gray, gray, gray, 1.0f);
			asteroids.Sizes[i] = (0.1f + (float)SolarSystem.rnd.NextDouble()) * 500.0f;
		}

		asteroids.Params = _config.AsteroidParams;
		asteroids.Active = true;
		asteroids.name = "asteroids";
		return asteroids;
	}

	/// <summary>
	/// Follows the asteroid recipe with beltHeight 0.45 R, so radius spans 0.55 R to 1.45 R, side
	/// stays within ±1 and sizes span 500 to 5500; the caller sets the name.
	/// </summary>
	private GLPointsData GenerateKuiperPoints()
	{
		GLPointsData kuiper = new GLPointsData();
		kuiper.Points = new Vector3[400];
		kuiper.Colors = new ColorByte[400];
		kuiper.Sizes = new float[400];
		
		float beltRadius = Evrerel.Space.AstroConstants.KuiperBeltRadius;
		float beltHeight = beltRadius * 0.45f;
		
		for(int i = 0; i < 400; i++){
			
			float ang = (float)SolarSystem.rnd.NextDouble() * 2 * Mathf.PI;
			float height = (float)SolarSystem.rnd.NextDouble() - 0.5f;
			float side = ((float)SolarSystem.rnd.NextDouble() - 0.5f) * 2.0f;
			
			float radius = beltRadius + (8.0f * (height * height * height)) * beltHeight;
			
			kuiper.Points[i] = new Vector3(radius * Mathf.Cos(ang), beltHeight * (0.25f - Mathf.Abs(height * height)) * side, radius * Mathf.Sin(ang));
			
			float gray = ((float)SolarSystem.rnd.NextDouble()) / 4.0f + 0.3f;
			kuiper.Colors[i] = new ColorByte(gray, gray, gray, 1.0f);
			kuiper.Sizes[i] = (0.1f + (float)SolarSystem.rnd.NextDouble()) * 500.0f * 10;
		}
		
		kuiper.Params = _config.KuiperParams;
		kuiper.Active = true;
		return kuiper;
	}

	/// <summary>
	/// Scatters points over rings of normalized radius up to 1, splits each ring into angular cells
	/// of about equal area with one random point per cell, then maps them to galaxy scale around
	/// GalaxyModel.SunPos.
	/// </summary>
	GLPointsData GenerateGalaxyFogPoints()
	{
		int pointsCount = 0;
		float ringWidth = 0;
		
		// The feature flag picks 400 slots with ring width 0.06, or 10 slots with width 0.12.
		if (FeaturesAvailability.AllowManyGalaxyPoints) {
			pointsCount = 400;
			ringWidth = 0.06f;
		}  else {
			pointsCount = 10; 
			ringWidth = 0.12f;
		}
		float galaxyRadius = 8.0e12f;
		
		float ringArea = Mathf.PI * ringWidth * ringWidth;
		
		float prevLoc = 0.0f;
		float prevAng = 0.0f;
		float loc     = 0.0f;
		float ang     = 0.0f;
		float angAdd  = 0.0f;

		GLPointsData fog = new GLPointsData();
		fog.Points = new Vector3[pointsCount];
		fog.Colors = new ColorByte[pointsCount];
		fog.Sizes = new float[pointsCount];

		for(int i = 0; i < pointsCount; i++){			
			
			loc    = prevLoc + ringWidth;
			// Filling stops once a ring's outer edge would pass normalized radius 1.
			if(loc > 1.0f){
				break;
			}
			
			// A cell of angle a in ring [prevLoc, loc] has area a*(loc² - prevLoc²)/2, so this
			// angle gives each cell area ringArea. For ring k from the center that difference is
			// (2k+1)w², about 2k+1 cells.
			ang    = prevAng + (2.0f * ringArea) / (loc * loc - prevLoc * prevLoc);
			
			// Rounding the cell count up with Ceil shrinks the step, so a whole number of cells
			// fills the ring.
			angAdd = 2 * Mathf.PI / Mathf.Ceil(2 * Mathf.PI / ((2.0f * ringArea) / (loc * loc - prevLoc * prevLoc)));
			ang    = prevAng + angAdd;
			
			// Past a full turn the ring is done, and the next ring starts again at angle 0.
			if (ang > 2 * Mathf.PI) {
				prevLoc += ringWidth;
				loc    += ringWidth;
				prevAng = 0;
				continue;
			}
			
			float x = (float)(SolarSystem.rnd.NextDouble() * (loc - prevLoc) + prevLoc);
			float y = (float)(SolarSystem.rnd.NextDouble() * (ang - prevAng) + prevAng);
			
			
			Vector3 pos = new Vector3(x * Mathf.Cos(y), 0, x * Mathf.Sin(y));
			prevAng = ang;
			// y is 0, so only the x and z scaling by galaxyRadius matters before GalaxyRotation
			// turns the plane.
			pos = Evrerel.Space.AstroConstants.GalaxyRotation * Vector3.Scale(pos, new Vector3(galaxyRadius, galaxyRadius / 10, galaxyRadius));
			
			
			fog.Points[i] = GalaxyModel.SunPos + pos;
			// Uses the same 1e-10 factor as the galaxy points.
			fog.Points[i] = fog.Points[i] * 0.0000000001f;
			
			float dist = pos.magnitude;
			// Size falls off as 8e24 / dist, with dist measured from the sun, and is capped at
			// 3e12. dist 4e12 gives 2e12, and points nearer than about 2.67e12 hit the cap.
			fog.Sizes[i] = Mathf.Min(8.0e24f / dist, 3000000000000);
			float gray = ((float)SolarSystem.rnd.NextDouble()) / 4.0f + 0.3f;
			fog.Colors[i] = new ColorByte(gray, gray, gray, 0.1f);
		}		

		fog.Params = _config.GalaxyFogParams;
		fog.Active = true;
		return fog;
	}
	
	/// <summary>
	/// Positions get 10 on load and 1e-10 after, a net 1e-9, so a file coordinate of 1e12 ends at
	/// 1e3. Params and Active replace the values LoadBinaryPoints set, before UpdateVBO runs.
	/// </summary>
	public void LoadStars()
	{
		starsPointsData = LoadBinaryPoints("Stars.dat", Evrerel.Space.AstroConstants.GalaToScreen, 10);
		ScaleStarParticles(ref starsPointsData, 0.0000000001f);
		starsPointsData.Params = _config.StarParams;
		starsPointsData.Active = true;
		starsPointsData.name = "_starsPointsData";
		starsPointsData.UpdateVBO();
		AllPoints1.Add(starsPointsData);
	}

	/// <summary>
	/// Takes points, colors and sizes from PlanetLoader's collections as they stand when called.
	/// </summary>
	public void LoadHuds()
	{
		hudPointsData = new GLPointsData();
		hudPointsData.Points = PlanetLoader.Points.ToArray();
		hudPointsData.Colors = PlanetLoader.Colors.ToArray();
		hudPointsData.Sizes = PlanetLoader.Sizes.ToArray();
		
		hudPointsData.Params = _config.HudParams;
		hudPointsData.Active = true;
		hudPointsData.name = "_hudPointsData";
		hudPointsData.UpdateVBO();	
		AllPoints2.Add(hudPointsData);
	}

	/// <summary>
	/// The galaxy set is reshaped before its VBO update; the fog set is generated afterwards and
	/// also appended to AllPoints1.
	/// </summary>
	public void LoadGala()
	{
		galaxyPointsData = LoadBinaryPoints("GalaPoints.dat", Evrerel.Space.AstroConstants.GalaxyRotation, 1);
		HiperbolateMilkyWayParticles(ref galaxyPointsData);
		galaxyPointsData.Params = _config.GalaParams;
		galaxyPointsData.Active = true;
		galaxyPointsData.name = "_galaxyPointsData";
		galaxyPointsData.UpdateVBO();
		AllPoints1.Add(galaxyPointsData);
		
		galaxyFogPointsData = GenerateGalaxyFogPoints();
		galaxyFogPointsData.name = "_galaxyFogPointsData";		
		galaxyFogPointsData.UpdateVBO();
		AllPoints1.Add(galaxyFogPointsData);
	}

	/// <summary>
	/// Each generator runs twice, so every belt gets two independent random sets, and the names set
	/// here replace the asteroid generator's own name.
	/// </summary>
	public void LoadBelts()
	{
		asteroidPointsData1 = GenerateAsteroidPoints();
		asteroidPointsData1.name = "asteroids1";
		asteroidPointsData1.UpdateVBO();
		AllPoints2.Add(asteroidPointsData1);
		
		asteroidPointsData2 = GenerateAsteroidPoints();		
		asteroidPointsData2.name = "asteroids2";
		asteroidPointsData2.UpdateVBO();		
		AllPoints2.Add(asteroidPointsData2);

		kuiperPointsData1 = GenerateKuiperPoints();
		kuiperPointsData1.name = "kuiper1";
		kuiperPointsData1.UpdateVBO();		
		AllPoints2.Add(kuiperPointsData1);

		kuiperPointsData2 = GenerateKuiperPoints();
		kuiperPointsData2.name = "kuiper2";
		kuiperPointsData2.UpdateVBO();
		AllPoints2.Add(kuiperPointsData2);
	}
	
	/// <summary>
	/// Loads materials by name from Resources, adding the 3d suffix when for3dTV is set. The null
	/// checks allow calls before or between Load calls. Stars and HUD share StarsPoint, and both
	/// belts use AsteroidPoint.
	/// </summary>
	public void ApplyMaterials(bool for3dTV)
	{
		if(starsPointsData != null){
			starsPointsData.Mat = (Material)Resources.Load("Materials/StarsPoint" + (for3dTV ? "3d" : String.Empty), typeof(Material));
		}

		if(hudPointsData != null){
			hudPointsData.Mat = (Material)Resources.Load("Materials/StarsPoint" + (for3dTV ? "3d" : String.Empty), typeof(Material));
		}

		if(galaxyPointsData != null){
			galaxyPointsData.Mat = (Material)Resources.Load("Materials/GalaxyPoint" + (for3dTV ? "3d" : String.Empty), typeof(Material));
		}

		if(galaxyFogPointsData != null){
			galaxyFogPointsData.Mat = (Material)Resources.Load("Materials/GalaxyFogPoint" + (for3dTV ? "3d" : String.Empty), typeof(Material));
		}

		if(asteroidPointsData1 != null){
			asteroidPointsData1.Mat = (Material)Resources.Load("Materials/AsteroidPoint" + (for3dTV ? "3d" : String.Empty), typeof(Material));
		}
		
		if(asteroidPointsData2 != null){
			asteroidPointsData2.Mat = (Material)Resources.Load("Materials/AsteroidPoint" + (for3dTV ? "3d" : String.Empty), typeof(Material));
		}

		if(kuiperPointsData1 != null){
			kuiperPointsData1.Mat = (Material)Resources.Load("Materials/AsteroidPoint" + (for3dTV ? "3d" : String.Empty), typeof(Material));
		}

		if(kuiperPointsData2 != null){
			kuiperPointsData2.Mat = (Material)Resources.Load("Materials/AsteroidPoint" + (for3dTV ? "3d" : String.Empty), typeof(Material));
		}
	}
}
