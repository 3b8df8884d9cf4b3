/*
 * Holds a star's name, position and radius, set once by the constructor and read-only from
 * outside.
 */
using UnityEngine;

using Evrerel.SolarWalk;

public class StarInfo
{
  public string Name { get; private set; }

  public Vector3 Position { get; private set; }

  public float Radius { get; private set; }

  public StarInfo(string name, Vector3 position, float radius)
  {
    this.Name = name;
    this.Position = position;
    this.Radius = radius;
  }
}
