/*
 * Holds one named point on a planet surface as a Cartesian position with size and importance, plus
 * display objects that are never saved. Save and Load write and read the same six fields in the
 * same order (x, y, z, name, size, importance), so the two must change together. SizeComparer
 * orders locations by size, then by importance.
 */
using System.Collections.Generic;
using System.IO;
using Evrerel.Lib;
using UnityEngine;

namespace Evrerel.Space.Planets
{
    public struct PlanetLoc
    {
        public Vector3 loc;
        public string name;

        public float size;
        public float importance;

        public TextMesh textMesh;
        public BoxCollider collider;
        public SimpleSprite simpleSprite;

        public float scale;

        /// <summary>
        /// Takes latitude before longitude but passes longitude first to MathEx.LonLatDegToDecart;
        /// size and importance default to 50, scale to 0, and the display references to null.
        /// </summary>
        public PlanetLoc(string name, float lat, float lon)
        {
            this.name = name;
            this.loc = MathEx.LonLatDegToDecart(lon, lat);
            this.size = 50;
            this.importance = 50;
            this.textMesh = null;
            this.simpleSprite = null;
            this.collider = null;
            this.scale = 0;
        }

        /// <summary>
        /// textMesh, collider, simpleSprite and scale are not written, so Load leaves whatever they
        /// already hold.
        /// </summary>
        internal void Save(BinaryWriter writer)
        {
            writer.Write(loc.x);
            writer.Write(loc.y);
            writer.Write(loc.z);
            writer.Write(name);
            writer.Write(size);
            writer.Write(importance);
        }
        internal void Load(BinaryReader reader)
        {
            loc.x = reader.ReadSingle();
            loc.y = reader.ReadSingle();
            loc.z = reader.ReadSingle();
            name = reader.ReadString();
            size = reader.ReadSingle();
            importance = reader.ReadSingle();
        }

        /// <summary>
        /// Ascending order: smaller size first, and on equal size the smaller importance, e.g.
        /// (size 50, importance 20) before (50, 30); 0 only when both fields match.
        /// </summary>
        public struct SizeComparer : IComparer<PlanetLoc>
        {
            public int Compare(PlanetLoc x, PlanetLoc y)
            {
                if (x.size < y.size)
                {
                    return -1;
                }
                if (x.size > y.size)
                {
                    return 1;
                }

                if (x.importance < y.importance)
                {
                    return -1;
                }
                if (x.importance > y.importance)
                {
                    return 1;
                }
                
                return 0;
            }
        }
    }
}
