/// <summary>
/// Загрузка атласа планет из файлов
/// - Если запускается в редакторе под OS X - пытается конвертировать текстовые файлы данных описанию папок объектов в один бинарные
/// - Иначе - загружает бинарник. Данные разбиваются по папкам
/// Загрузившись, оценет параметры объекта относительно атласа
/// </summary>


using UnityEngine;

using System;
using System.Collections.Generic;
using System.IO;

using Evrerel.Lib;
using Evrerel.SolarWalk;

using Evrerel.Space.Planets;

/// <summary>
/// LoadAtlas must run before the other members, since both arrays start null and only
/// GetLocationCoordinates checks for that.
/// </summary>
public class PlanetAtlas
{
    /// <summary>
    /// Features in load order; each _catData[k].fdIndexes lists the positions in this array of
    /// features whose kind is k.
    /// </summary>
    FeatureData[] _data = null;
    Category[] _catData = null;

    Planet parentPlanet;

    /// <summary>
    /// -1 means no selection; the selected feature is forced visible and opaque by UpdatePOIItems.
    /// </summary>
    int selectedIndex = -1;

    public PlanetAtlas()
    {
    }

    public int CategoriesCount
    {
        get
        {
            return _catData.Length;
        }
    }

    public int FeatureDataCount
    {
        get
        {
            return _data.Length;
        }
    }

    public int GetItemsCountInCategory(int index)
    {
        return _catData[index].fdIndexes.Count;
    }

    public FeatureData GetFeatureDataByIndex(int index)
    {
        return _data[index];
    }

    /// <summary>
    /// index is a position inside the category's list, which is mapped to a position in _data.
    /// </summary>
    public FeatureData GetFeatureDataByIndexInCategory(int index, int catIndex)
    {
        return GetFeatureDataByIndex(_catData[catIndex].fdIndexes[index]);
    }

    public int GetItemIndexByIndexInCategory(int index, int catIndex)
    {
        return _catData[catIndex].fdIndexes[index];
    }

    public Category GetCategoryByIndex(int index)
    {
        return _catData[index];
    }

    /// <summary>
    /// Linear scan returning the first name match; with none, default(FeatureData) is returned.
    /// </summary>
    public FeatureData GetFeatureDataByName(string name)
    {
        for (int i = 0; i != _data.Length; ++i)
        {
            if (_data[i].name == name)
            {
                return (_data[i]);
            }
        }

        return default(FeatureData);
    }

    /// <summary>
    /// With no name match, selectedIndex keeps its previous value.
    /// </summary>
    public void SetSelectedFeature(FeatureData fd)
    {
        for (int i = 0; i != _data.Length; ++i)
        {
            if (_data[i].name == fd.name)
            {
                selectedIndex = i;
                break;
            }
        }
    }

    /// <summary>
    /// Only in the OS X editor is the text data under StreamingAssets/Atlas/&lt;planet name&gt;
    /// converted to binary first; the binary is then loaded by planet name, and only
    /// FileLoadException is caught.
    /// </summary>
    public void LoadAtlas(Planet planet)
    {
        if (planet == null)
        {
            Debug.Log("ERROR: LoadAtlas for null planet");
            return;
        }

        parentPlanet = planet;
        try
        {
            string atlasFolder = Path.Combine(Application.streamingAssetsPath, "Atlas");
            string assetString = Path.Combine(atlasFolder, parentPlanet.name);

            if (Application.platform == RuntimePlatform.OSXEditor)
            {
                LocationConverter.ConvertDataTextToBinary(assetString);
            }

            LocationConverter.LoadDataBinary(parentPlanet.name, out _data, out _catData);

            for (int i = 0; i < _data.Length; ++i)
            {
                // With Radius 1, a realSize of 64 becomes 64 / 6400 = 0.01 and drawSize 0.01; a
                // realSize of 1 becomes 0.00015625 and drawSize is raised to 0.005; a realSize of
                // 0 gets drawSize 0.004, just under that floor.
                _data[i].realSize = _data[i].realSize / (planet.Radius * 6400);
                _data[i].drawSize = Mathf.Max(0.005f, _data[i].realSize);
                if (_data[i].realSize == 0)
                {
                    _data[i].drawSize = 0.004f;
                }

                // kind must be a valid index into _catData; indices are appended in _data order,
                // so each category list is ascending.
                _catData[_data[i].kind].fdIndexes.Add(i);
            }
        }
        catch (FileLoadException ex)
        {
            Debug.Log("ERROR: LoadAtlas FileNotLoaded with exception" + ex);
            // Without its data the atlas is left empty, as every accessor reads both arrays.
            _data = new FeatureData[0];
            _catData = new Category[0];
        }
    }

    /// <summary>
    /// Stays Vector3.zero when nothing matches or no data is loaded.
    /// </summary>
    public void GetLocationCoordinates(string place, out Vector3 locationCoordinates)
    {
        locationCoordinates = Vector3.zero;
        for (int i = 0; _data != null && i != _data.Length; ++i)
        {
            if (_data[i].name == place)
            {
                locationCoordinates = _data[i].loc;
                break;
            }
        }
    }

    /// <summary>
    /// Shows, fades or hides a label item for each feature from camera angles and the feature's
    /// size on screen.
    /// </summary>
    public void UpdatePOIItems()
    {
        if (parentPlanet == null)
        {
            return;
        }
        Camera camera = SolarSystem.Instance.SolarCameraManager.MainCamera.camera;
        float poiOnCameraAngle = 0.5f; //cos(60 degrees)

        Vector3 planetCenter = parentPlanet.SurfaceTransform.position;

        int addedCount = 0;
        int hidedCount = 0;
        Color clr = Color.red;

        for (int i = 0; i < _data.Length; ++i)
        {
            // Kind-0 features named "Scene..." get no label; GetScenes returns them.
            if (_data[i].kind == 0 && _data[i].name.StartsWith("Scene"))
            {
                continue;
            }

            Vector3 loc = parentPlanet.SurfaceTransform.TransformPoint(_data[i].loc);

            Vector3 planetNormal = (loc - planetCenter).normalized;
            Vector3 cameraNormal = (loc - camera.transform.position).normalized;
            Vector3 cameraForward = camera.transform.forward;
            Vector3 cameraToPlanet = (planetCenter - camera.transform.position).normalized;

            float planetOnCameraAngle = Vector3.Dot(cameraForward, cameraNormal);
            float cameraOnPlanetAngle = Vector3.Dot(-cameraToPlanet, planetNormal);
            bool isVisible = (planetOnCameraAngle >= poiOnCameraAngle) && (cameraOnPlanetAngle >= poiOnCameraAngle);
            // Below a planet screen size of 2 the angle test is ignored.
            if (parentPlanet.PlanetScreenSize < 2)
            {
                isVisible = true;
            }
            // Outside 0.1 to 1.7 the label is hidden, from 0.1 to 0.3 it fades in, from 1.3 to 1.7
            // it fades out; e.g. drawSize 0.01 at screen size 20 gives 0.2 and alpha (0.2 - 0.1) /
            // 0.2 = 0.5, and at screen size 150 gives 1.5 and alpha (1.7 - 1.5) / 0.4 = 0.5.
            float realSize = _data[i].drawSize * parentPlanet.PlanetScreenSize;

            float good_min = 0.1f;
            float good_max = 0.3f;
            float good_max_2 = 1.3f;
            float good_min_2 = 1.7f;
            if (realSize < good_min || realSize > good_min_2)
            {
                isVisible = false;
            }
            else if (realSize < good_max)
            {
                clr.a = (realSize - good_min) / (good_max - good_min);
            }
            else if (realSize > good_max_2)
            {
                clr.a = (good_min_2 - realSize) / (good_min_2 - good_max_2);
            }
            else
            {
                clr.a = 1;
            }


            if (i == selectedIndex)
            {
                clr.a = 1;
                isVisible = true;
            }

            // When the atlas is not on target, every label is hidden, the selected one included.
            isVisible &= parentPlanet.IsAtlasOnTarget;

            if (!isVisible)
            {
                // A hidden feature's item goes back to POIItemStorage and its reference is
                // cleared, so it is re-fetched when it becomes visible again.
                if (_data[i].poi != null)
                {
                    POIItemStorage.DeactivateItem(_data[i].poi.GetComponent<POIItem>());
                    _data[i].poi = null;
                    hidedCount++;
                }
            }
            else
            {
                if (_data[i].poi == null)
                {
                    // At most 11 new items are created per call; the rest are skipped and picked
                    // up on later calls.
                    if (addedCount > 10) continue;
                    _data[i].poi = POIItemStorage.ActivateItem(parentPlanet.POIs.transform, _data[i]).gameObject;
                    addedCount++;
                }

                POIItem item = _data[i].poi.GetComponent<POIItem>();
                Color tColor = item.spriteText.textColor;
                tColor.a = clr.a;
                item.spriteText.SetColor(tColor);

                // True when any of item.loc's first three points has its surface normal toward the
                // camera and lies within about 32 degrees (cos 0.85) of the view direction; the
                // item's object is active only then, and item.loc needs at least three entries.
                bool isBackHide = false;
                for (int j = 0; j < 3 && !isBackHide; ++j)
                {
                    Vector3 loc1 = parentPlanet.SurfaceTransform.TransformPoint(item.loc[j]);
                    Vector3 planetNormal1 = parentPlanet.SurfaceTransform.TransformDirection(item.loc[j].normalized);
                    Vector3 cameraNormal1 = (loc1 - camera.transform.position).normalized;
                    float planetOnCameraAngle1 = Vector3.Dot(cameraForward, cameraNormal1);
                    float cameraOnPlanetAngle1 = Vector3.Dot(planetNormal1, cameraNormal1);

                    isBackHide |= (cameraOnPlanetAngle1 < 0) && (planetOnCameraAngle1 > 0.85f);
                }

                item.gameObject.SetActive(isBackHide);
            }
        }
    }

    /// <summary>
    /// Matches the "Scene" prefix for features of any kind.
    /// </summary>
    public FeatureData[] GetScenes()
    {
        List<FeatureData> poi = new List<FeatureData>();
        for (int i = 0; i < _data.Length; ++i)
        {
            if (_data[i].name.StartsWith("Scene"))
            {
                poi.Add(_data[i]);
            }
        }

        return poi.ToArray();
    }
}
