using UnityEngine;

/// <summary>
/// One atlas feature of a planet surface: name, category, size and place (lat/lon in degrees and
/// loc, the unit-sphere point in the surface's local space); poi is its label while shown.
/// </summary>
public struct FeatureData
{
    public string name;
    public int kind;
    public float realSize;
    public float drawSize;
    public Vector3 loc;
    public GameObject poi;
    public float lat;
    public float lon;
}
