/*
 * Static helpers for a Unity app. They cover a device pixel scale snapped to fixed steps and
 * cached, per-platform asset bundle paths and file URLs, and blocking file or URL reads that
 * return null on failure. They also cover recursive directory copies and listings, scene-hierarchy
 * walks that set layers, colors, font sizes and materials, a byte-size formatter, and prefab and
 * persistent-component creation. pixelScale is recomputed on every read, while PixelScale snaps it
 * through RoundPixelScale once per type and keeps the result.
 */
using UnityEngine;
using Evrerel;
using Evrerel.Interface;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Debug = UnityEngine.Debug;
using Object = System.Object;

public class Utils
{
    /// <summary>
    /// Steps the pixel scale is snapped to; index 0, which is 1f, is the starting choice in
    /// RoundPixelScale.
    /// </summary>
    public static float[] SupportedScales = { 1f, 1.5f, 2f, 3f, 4f };

    /// <summary>
    /// Cache for PixelScale, one slot each for types 0 and 1. A value of 0f marks an unfilled slot,
    /// which works because every supported scale is nonzero.
    /// </summary>
    private static float[] roundedPixelScale = new float[2];
    /// <summary>
    /// With a dpi of 0 the values are 1 and 1.5. Otherwise index 0 weighs dpi / 132 by 3/4 and the
    /// shorter side / 768 by 1/4; example: dpi 264 and a shorter side of 1536 give 1.5 + 0.5 = 2.
    /// </summary>
    private static float[] pixelScale
    {
        get
        {
            // Strange formula for device independence
            return new[] { 
                (Device.dpi != 0 ? ((Device.dpi / 132f) * 3f / 4f) + (Mathf.Min(Screen.currentResolution.width, Screen.currentResolution.height) / 768f * 1f / 4f) : 1),
                (Device.dpi != 0 ? (((3f / 8f) + (Mathf.Min(Screen.currentResolution.width, Screen.currentResolution.height) / Device.dpi * 2.54f - 4.987f) * 0.024512308f) / 2.54f*Device.dpi/24) : 1.5f) };
        
        }
    }
    public static void PrintPixelScale()
    {
        // -1 when Screen.dpi reports 0; otherwise the shorter side divided by Device.dpi.
        var tabletValue = Screen.dpi != 0 ? Mathf.Min(Screen.width, Screen.height) / Device.dpi : -1;
        Debug.Log("PIXEL SCALES FOR " + SystemInfo.deviceModel + " are " + pixelScale[0] + " and " + pixelScale[1]
            + "\nRounded PIXEL SCALES FOR " + SystemInfo.deviceModel + " are " + RoundPixelScale(0) + " and " + RoundPixelScale(1)
            + "\nDPI = " + Screen.dpi + ", Screen size = " + Mathf.Min(Screen.width, Screen.height)
            + "\nIs tablet = " + Device.IsTablet + ", tablet value = " + tabletValue);
    }

    public static float NotRoundedPixelScale(int type = 1)
    {
        // type must be 0 or 1, the only indexes of the two-element array.
        return pixelScale[type];
    }

    private static float RoundPixelScale(int type = 1)
    {
        var orig = Utils.NotRoundedPixelScale(type);
        var bestRatio = orig;
        var result = 0;
        // Picks the step nearest to orig by ratio, not difference, starting from 1f at ratio orig.
        // Example: orig 2.2 gives ratios 1.47 for 1.5, 1.1 for 2, 1.36 for 3 and 1.82 for 4, so 2
        // is chosen.
        for (var i = 1; i < SupportedScales.Length; i++)
        {
            var ratio = orig > SupportedScales[i] ? orig / SupportedScales[i] : SupportedScales[i] / orig;
            if (bestRatio > ratio)
            {
                bestRatio = ratio;
                result = i;
            }
        }
        return SupportedScales[result];
    }
    
    public static float PixelScale(int type = 1)
    {
        // Computed on the first call for a type and then reused, so later screen changes do not
        // affect it.
        if (roundedPixelScale[type] == 0f)
            roundedPixelScale[type] = RoundPixelScale(type);
        return roundedPixelScale[type];
    }
    
    private static bool IsFilePath(string path)
    {
        // Paths with these prefixes are already URLs, and the helpers below leave them as they
        // are.
        return path.StartsWith("file:") || path.StartsWith("jar:file:");
    }

    public static string AddAssetBundlePrefix(string path)
    {
        if (IsFilePath(path))
            return path;

        switch (Application.platform)
        {
            case RuntimePlatform.WP8Player:
                return "file:///" + path;
            default:
                return @"file://" + path;
        }
    }

    /// <summary>
    /// Gives the same result as AddAssetBundlePrefix for every input.
    /// </summary>
    public static string AddFileScheme(string path)
    {
        if (IsFilePath(path))
            return path;

        switch (Application.platform)
        {
            case RuntimePlatform.WP8Player:
                return "file:///" + path;
            default:
                return @"file://" + path;
        }
    }

    public static string ChangeExtension(string path, string ext)
    {
        // A null or empty ext returns path unchanged rather than passing it to
        // Path.ChangeExtension, which would remove or alter the existing extension.
        if (string.IsNullOrEmpty(ext))
            return path;
        return Path.ChangeExtension(path, ext);
    }

    public static string StreamingAssetBundlePath
    {
        get
        {
            // iOS, Android and WP8 players read from streamingAssetsPath; every other platform,
            // editors included, uses the MacOSX bundle folder beside the project.
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.Android:
                case RuntimePlatform.WP8Player:
                    return Application.streamingAssetsPath;
                default:
                    return EditorAssetBundlesPath();
            }
        }
    }

    public static string GetAssetBundlesPath(string path)
    {
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
            case RuntimePlatform.Android:
            case RuntimePlatform.WP8Player:
                path = Path.Combine(Application.streamingAssetsPath, path);
                break;
            default:
                var editorAssetBundlesPath = EditorAssetBundlesPath();
                path = Path.Combine(editorAssetBundlesPath, path);
                break;
        };
        // Example: ui/menu on Android becomes streamingAssetsPath/ui/menu.unity3d.
        return path + ".unity3d";
    }

    public static string EditorAssetBundlesPath()
    {
        // Example: a dataPath of /Proj/Assets gives /Proj/RawData/AssetBundles/MacOSX.
        var path = GetParentDirectory(Application.dataPath, 1);
        path = Path.Combine(path, "RawData");
        path = Path.Combine(path, "AssetBundles");
        path = Path.Combine(path, "MacOSX");
        return path;
    }

    public static string EditorAssetsPath()
    {
        var path = GetParentDirectory(Application.dataPath, 1);
        path = Path.Combine(path, "RawData");
        path = Path.Combine(path, "Assets");
        path = Path.Combine(path, "MacOSX");
        return path;
    }

    public static string GetParentDirectory(string path, int parentCount)
    {
        // A null or empty path or a count below 1 returns path unchanged. Example: /a/b/c with a
        // count of 2 goes to /a/b and then /a.
        if (String.IsNullOrEmpty(path) || parentCount < 1)
            return path;

        var parentDirectory = Path.GetDirectoryName(path);

        if (--parentCount > 0)
            return GetParentDirectory(parentDirectory, parentCount);
        else
            return parentDirectory;

    }

    public static bool? IsFileExists(string path, Action falseAction)
    {
        // file: and jar:file: URLs cannot be checked with File.Exists, so they return null without
        // running falseAction. A null path or a missing file runs falseAction and returns false.
        if (path != null && IsFilePath(path))
        {
            return null;
        }
        var exists = path != null;
        if (exists && !File.Exists(path))
            exists = false;
        if (!exists)
            falseAction();
        return exists;
    }

    public static void CopyFileFromStreamingAssets(string sourceFilePath, string destFilePath)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // On Android the source is read through LoadBinaryFromStreamingAssets, which handles
            // paths containing ://. Other platforms copy directly, and File.Copy throws if the
            // destination exists.
            var data = LoadBinaryFromStreamingAssets(sourceFilePath);
            WriteAllBytes(destFilePath, data);
        }
        else
        {
            File.Copy(sourceFilePath, destFilePath);
        }
    }

    public static string ReadAllText(string path)
    {
        return File.ReadAllText(path);
    }

    public static string ReadAllText(string path, Encoding encoding)
    {
        return File.ReadAllText(path, encoding);
    }

    public static void WriteAllText(string path, string contents)
    {
        File.WriteAllText(path, contents);
    }

    public static byte[] ReadAllBytes(string path)
    {
        return File.ReadAllBytes(path);
    }

    public static void WriteAllBytes(string path, byte[] bytes)
    {
        File.WriteAllBytes(path, bytes);
    }

    public static string LoadTextFromStreamingAssets(string path)
    {
        // Paths containing :// go through WWW, and the loop spins until the request finishes, so
        // the call blocks; any WWW error gives null.
        if (path.Contains("://"))
        {
            var textReader = new WWW(path);
            while (!textReader.isDone);
            return (textReader.error != null) ? null : textReader.text;
        }

        string result;

        // Local read failures of any kind are swallowed and give null.
        try
        {
            result = ReadAllText(path);
        }
        catch
        {
            result = null;
        }
        return result;
    }

    public static byte[] LoadBinaryFromStreamingAssets(string path)
    {
        // Same blocking and null-on-failure rules as LoadTextFromStreamingAssets, but returns
        // bytes.
        if (path.Contains("://"))
        {
            var textReader = new WWW(path);
            while (!textReader.isDone);
            return (textReader.error != null) ? null : textReader.bytes;
        }

        byte[] result;

        try
        {
            result = ReadAllBytes(path);
        }
        catch
        {
            result = null;
        }
        return result;
    }

    public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
    {
        var dir = new DirectoryInfo(sourceDirName);
        var dirs = dir.GetDirectories();

        if (!dir.Exists)
        {
            throw new DirectoryNotFoundException(
                "Source directory does not exist or could not be found: "
                + sourceDirName);
        }

        // A missing destination folder is created, and files already there are overwritten.
        if (!Directory.Exists(destDirName))
        {
            Directory.CreateDirectory(destDirName);
        }

        var files = dir.GetFiles();
        for (int i = 0; i < files.Length; i++)
        {
            string temppath = Path.Combine(destDirName, files[i].Name);
            files[i].CopyTo(temppath, true);
        }

        // Subfolders are copied only when copySubDirs is set, recursing with the same flag.
        if (copySubDirs)
        {
            for (int i = 0; i < dirs.Length; i++)
            {
                string temppath = Path.Combine(destDirName, dirs[i].Name);
                DirectoryCopy(dirs[i].FullName, temppath, copySubDirs);
            }
        }
    }
    
    public static string[] GetAllFiles (string targetDirectory, string template = "*")
    {
        // Depth-first: a folder's own matches come before those of its subfolders, and template
        // applies at every level.
        var list = new List<string>(Directory.GetFiles (targetDirectory, template));
        string [] folders = Directory.GetDirectories (targetDirectory);
        foreach (string folder in folders)
        {
            var files = GetAllFiles (folder, template);
            list.AddRange (files);
        }
        return list.ToArray ();
    }
    
    public static bool SearchFunction(string text, string search)
    {
        // The search string is escaped, so it matches as plain text. It matches only at the start
        // of the text or after whitespace, so it acts as a word-prefix search.
        return Regex.IsMatch(text, @"(\s|^)" + Regex.Escape(search), RegexOptions.IgnoreCase);
    }

    public static void SetLayerRecursively(GameObject obj, int newLayer)
    {
        if (null == obj)
        {
            return;
        }

        obj.layer = newLayer;

        // Visits every descendant depth-first, giving each the same layer.
        foreach (Transform child in obj.transform)
        {
            if (null == child)
            {
                continue;
            }
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }

    public static Transform FindChildRecursively(Transform tr, string name)
    {
        // Depth-first in child order: each child's name is checked before its subtree, and tr
        // itself is never compared. The first match is returned, or null if none.
        for (int i = 0; i < tr.childCount; i++)
        {
            Transform child = tr.GetChild(i);
            if (child.name == name)
            {
                return child;
            }

            if (child.childCount == 0)
            {
                continue;
            }

            var result = Utils.FindChildRecursively(child, name);
            if (result != null)
            {
                return result;
            }
        }
        return null;
    }

    public static void UpdateMaterialRecursively(Transform currentTransform, Action<Material> materialAction)
    {
        if (materialAction == null)
            return;
        // Every material on a renderer goes to materialAction, and then every child is visited.
        if (currentTransform.renderer != null)
        {
            foreach (Material material in currentTransform.renderer.materials)
                materialAction(material);
        }
        int childCount = currentTransform.childCount;
        for (int i = 0; i != childCount; ++i)
        {
            Transform childTransform = currentTransform.GetChild(i);
            UpdateMaterialRecursively(childTransform, materialAction);
        }
    }

    public static void ColorizeRecursively(Transform transform, Func<string, Color> colorByKey)
    {
        if (null == transform)
        {
            return;
        }

        var colored = transform.GetComponent<Colored>();
        if (colored != null)
        {
            // Only Colored components with a nonempty colorTag are updated, with the color from
            // colorByKey.
            if (!string.IsNullOrEmpty(colored.colorTag))
            {
                colored.color = colorByKey(colored.colorTag);
            }
        }

        foreach (Transform child in transform)
        {
            ColorizeRecursively(child, colorByKey);
        }
    }

    public static void ChangeFontRecursively(Transform transform, Func<string, int> fontSizeByKey)
    {
        if (null == transform)
        {
            return;
        }

        var spriteText = transform.GetComponent<SpriteText>();
        if (spriteText != null)
        {
            // Only SpriteText components with a nonempty characterSizeTag get a new size from
            // fontSizeByKey.
            if (!string.IsNullOrEmpty(spriteText.characterSizeTag))
            {
                spriteText.BaseCharacterSize = fontSizeByKey(spriteText.characterSizeTag);
            }
        }

        foreach (Transform child in transform)
        {
            ChangeFontRecursively(child, fontSizeByKey);
        }
    }

    public static void ChangeStyleRecursively(Transform transform, Func<string, Color> colorByKey, Func<string, int> fontSizeByKey)
    {
        // Two full passes over the hierarchy: colors first, then font sizes.
        ColorizeRecursively(transform, colorByKey);
        ChangeFontRecursively(transform, fontSizeByKey);
    }

    public static string GetGameObjectPath(GameObject obj)
    {
        // Example: Button under Canvas at the scene root gives /Canvas/Button.
        string path = "/" + obj.name;
        while (obj.transform.parent != null)
        {
            obj = obj.transform.parent.gameObject;
            path = "/" + obj.name + path;
        }
        return path;
    }

    private static readonly string[] SIZE_NAMES = { "b", "kb", "mb", "gb", "tb" };

    public static string GetSizeString(long size)
    {
        // Negative sizes show as 0.0 b.
        if (size < 0) size = 0;
        int i = 0;
        // Moves to the next unit while the size in the current unit exceeds 1024, capped at tb.
        // Example: 1500 stops at kb and shows 1500 / 1024 as 1.5 kb, while exactly 1024 stays
        // 1024.0 b because the test is strict.
        for (; i < SIZE_NAMES.Length - 1 && (size >> 10*i) > 1024; i++);
        float result = (i == 0) ? (float)size : (float)(size >> (10*(i - 1))) / 1024;
        return string.Format("{0:0.0} {1}", result, SIZE_NAMES[i]);
    }

    public static T CreateComponent<T>(string prefabName) where T : Component
    {
        // Instantiates the named prefab from Resources and returns T from its root object.
        return ((GameObject)UnityEngine.Object.Instantiate(Resources.Load(prefabName))).GetComponent<T>();
    }

    /// <summary>
    /// The instance, made first on a hidden object named after T that outlives level loads.
    /// </summary>
    public static T PersistentComponent<T>(ref T instance) where T : Component
    {
        if (instance == null)
        {
            var go = new GameObject(typeof(T).Name);
            UnityEngine.Object.DontDestroyOnLoad(go);
            instance = go.AddComponent<T>();
        }
        return instance;
    }
}
