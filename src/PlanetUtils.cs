/*
 * Helpers for planet rendering. One estimates how much of the sun's disc a planet leaves visible
 * from the camera and where a lens flare goes. Others find platform-specific compressed textures
 * by blur level, falling back to Resources, and check for and locate installed high-detail
 * surfaces.
 */
using UnityEngine;
using System.IO;
using System;
using Evrerel;

public static class PlanetUtils {

    /// <summary>
    /// Scales the sun's position and radius by the planet distance over sunDistance so both discs
    /// sit at the same depth, then compares angular radii A and B with their separation A1. It
    /// returns 1 when the sun's disc is more than twice the planet's, the sun is behind the camera,
    /// the discs do not overlap, or the planet is farther than the sun. Otherwise it returns
    /// (A+A1-B)/(2A), so A 0.01, B 0.005, A1 0.005 gives 0.5; when the planet's disc lies inside
    /// the sun's it returns (A-B)/A. Neither result is clamped, and flarePosition is written only
    /// when the discs overlap.
    /// </summary>
    public static float CalculateSunIntersection(float planetRadius, Vector3 planetLastPosition, Vector3 sunPosition, Vector3 cameraPosition, float sunDistance, float sunRadius, ref Vector3 flarePosition) {
        var b = planetLastPosition - cameraPosition;
        var b_len = b.magnitude;
        var planetk = b_len / sunDistance;
        sunPosition = planetk * sunPosition;
        sunRadius = planetk * sunRadius;
        
        var a_len = b_len; 
        var c = sunPosition - b;
        var c_len = c.magnitude;
        var aSinA = sunRadius / a_len;
        var aSinB = planetRadius / a_len;
        
        if (sunRadius / planetRadius > 2.0f) {
            return 1f;
        }
        
        // Dividing by a_len squared treats the scaled sun vector as having the planet's distance
        // as its length.
        var cosA = Vector3.Dot(sunPosition, b) / (a_len * a_len);
        
        if (cosA < 0) 
            return 1f;
        
        var A = Mathf.Asin(aSinA);
        var B = Mathf.Asin(aSinB);
        var A1 = Mathf.Acos(cosA);
        
        if (A + B < A1) {
            return 1;
        } else if (b_len > sunDistance) {
            return 1;
        }
        
        var B1 = (Mathf.PI - A1) / 2; // approx
        var bSinB = a_len * aSinB / Mathf.Sin(B + B1);
        
        var bSinB_1 = bSinB / c_len;
        var flare_b = bSinB_1 * sunPosition + (1 - bSinB_1) * b;
        
        var bSinA = a_len * aSinA / Mathf.Sin(B1 - A);
        var bSinA_1 = bSinA / c_len;
        var flare_a = (1 + bSinA_1) * sunPosition - b * bSinA_1;
        
        float _al = (A + A1 - B) / (2 * A);
        
        flarePosition = cameraPosition + (flare_b + flare_a) / 2;
        
        if (A > A1 + B) {
            _al = (A - B) / A;
        }
        return _al;
    }

    /// <summary>
    /// Tries blur levels from blurIndex down to 0, naming each as kind/name plus a two-digit level;
    /// level 3 of earth under surface is surface/earth03. It returns the extension-less path of the
    /// first level whose compressed file exists. Otherwise it returns null, leaving resourceTexture
    /// holding the last Resources load, which is the one for level 0. On unlisted platforms the
    /// paths stay empty.
    /// </summary>
    public static string GetTextureName(string TextureBaseName, string textureKind, int blurIndex, out Texture2D resourceTexture) {
        resourceTexture = null;
        var texName = TextureBaseName;
        
        for (var i = blurIndex; i >= 0; i--) {
            string fullpath = string.Empty;
            string fullpath_dds = string.Empty;
            var minimizedPlanetName = string.Format("{0}{1:00}", textureKind + "/" + texName, i);
            switch(Application.platform) {
                case RuntimePlatform.IPhonePlayer:
                        fullpath = Path.Combine(Application.streamingAssetsPath, "PVRTextures/" + minimizedPlanetName);
                        fullpath_dds = fullpath + ".pvr";
                    break;
                case RuntimePlatform.Android:
                        fullpath = Path.Combine(Application.streamingAssetsPath, "ETCTextures/" + minimizedPlanetName);
                        fullpath_dds = fullpath + ".pvr";
                    break;
                case RuntimePlatform.OSXEditor:
                        fullpath = Path.Combine(Application.dataPath, "../DDSTextures/" + minimizedPlanetName);
                        fullpath_dds = fullpath + ".dds";
                    break;
                case RuntimePlatform.OSXPlayer:
                        fullpath = Path.Combine(Application.streamingAssetsPath, "DDSTextures/" + minimizedPlanetName);
                        fullpath_dds = fullpath + ".dds";
                    break;
            }
            
            if (TextureManager.Instance.FileExists(fullpath_dds))
                return fullpath;
            resourceTexture = (Texture2D)Resources.Load("PlantetTextures/" + minimizedPlanetName);
        }
        return null;
    }

    public static bool HasHiSurface(string planetName) {
        return StoreProvider.Instance.ItemInstalled("HD" + planetName.ToLower());
    }

    /// <summary>
    /// Capitalizes the first letter, so mars becomes Mars under the storage directory; an empty
    /// name throws on the index.
    /// </summary>
    public static string GetHiSurfacePath(string planetName) {
        var name = char.ToUpper(planetName[0]) + planetName.Substring(1);
        return Path.Combine(StoreEntry.StorageDir(), name);
    }
}
