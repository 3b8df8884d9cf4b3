using System.Globalization;
using System.IO;
using System.Linq;

using UnityEngine;

using Evrerel.Lib;

/// <summary>
/// The planet atlas files: each planet folder under StreamingAssets/Atlas holds the text sources
/// categories.txt (one name per line, line n is kind n) and features.txt (name, lat, lon, size in
/// km and kind, tab separated), and atlas.bin, the binary built from them that is loaded.
/// </summary>
public static class LocationConverter
{
    const string BinaryName = "atlas.bin";

    public static void ConvertDataTextToBinary(string folderPath)
    {
        string[] categories = File.ReadAllLines(Path.Combine(folderPath, "categories.txt"));
        string[][] features = File.ReadAllLines(Path.Combine(folderPath, "features.txt"))
            .Where(line => line.Length > 0).Select(line => line.Split('\t')).ToArray();
        using (var writer = new BinaryWriter(File.Create(Path.Combine(folderPath, BinaryName))))
        {
            writer.Write(categories.Length);
            foreach (string category in categories)
            {
                writer.Write(category);
            }
            writer.Write(features.Length);
            foreach (string[] feature in features)
            {
                writer.Write(feature[0]);
                for (int i = 1; i < 4; ++i)
                {
                    writer.Write(float.Parse(feature[i], CultureInfo.InvariantCulture));
                }
                writer.Write(int.Parse(feature[4], CultureInfo.InvariantCulture));
            }
        }
    }

    public static void LoadDataBinary(string planetName, out FeatureData[] data, out Category[] cats)
    {
        string path = Path.Combine(Path.Combine(Path.Combine(Application.streamingAssetsPath, "Atlas"), planetName), BinaryName);
        using (var reader = new BinaryReader(File.OpenRead(path)))
        {
            cats = new Category[reader.ReadInt32()];
            for (int i = 0; i < cats.Length; ++i)
            {
                cats[i] = new Category { name = reader.ReadString() };
            }
            data = new FeatureData[reader.ReadInt32()];
            for (int i = 0; i < data.Length; ++i)
            {
                data[i].name = reader.ReadString();
                data[i].lat = reader.ReadSingle();
                data[i].lon = reader.ReadSingle();
                data[i].realSize = reader.ReadSingle();
                data[i].kind = reader.ReadInt32();
                data[i].loc = MathEx.LonLatDegToDecart(data[i].lon, data[i].lat);
            }
        }
    }
}
