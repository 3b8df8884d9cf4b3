using UnityEngine;

using Evrerel.Interface;

/// <summary>
/// An atlas label on a planet surface: its text and three sample points (its ends and centre, on
/// the unit sphere in surface space) that PlanetAtlas tests against the camera.
/// </summary>
public class POIItem : MonoBehaviour
{
    public SpriteText spriteText;
    public Vector3[] loc;
}
