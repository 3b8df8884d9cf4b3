/*
 * Rendering feature switches. Quality above 2 enables high-performance stars, max-size textures
 * and HiSurfaceCapable; quality above 1 enables Earth's atmosphere and blur. Vertex-program
 * support comes from SystemInfo, and the four remaining switches are fixed at true.
 */
using UnityEngine;
using Evrerel;

public static class FeaturesAvailability
{
    public static bool UseHighPerformanceStars
    {
        get
        {
            // Each getter re-reads Device.Quality on every access, so a quality change shows on
            // the next read.
            return Device.Quality > 2;
        }
    }

    public static bool UseDetailedPlanetMeshes
    {
        get
        {
            return true;
        }
    }

    public static bool DrawEarthAtmosphere
    {
        get
        {
            return Device.Quality > 1;
        }
    }

    public static bool UseEarthGlossShader
    {
        get
        {
            return true;
        }
    }


    public static bool AllowMaxSizeTextures
    {
        get
        {
            return Device.Quality > 2;
        }
    }

    public static bool UseDetailedSatellitesModels
    {
        get
        {
            return true;
        }
    }

	public static bool AllowManyGalaxyPoints
	{
		get
		{
			return true;
		}
	}

    public static bool SupportVertexProgram
    {
        get
        {
            return SystemInfo.supportsVertexPrograms;
        }
    }

    public static bool HiSurfaceCapable
    {
        get
        {
            return Device.Quality > 2;
        }
    }

    public static bool UseBlur
    {
        get
        {
            return Device.Quality > 1;
        }
    }    
}
