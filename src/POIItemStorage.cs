using System.Collections.Generic;

using UnityEngine;

using Evrerel.Interface;
using Evrerel.Lib;

/// <summary>
/// The pool of atlas labels: hidden labels wait under the "POIItemStorage" object and are handed
/// out again, placed on the feature they show.
/// </summary>
public static class POIItemStorage
{
    static GameObject _storage;
    static readonly Stack<POIItem> _free = new Stack<POIItem>();

    public static void FindOrCreateStorage()
    {
        _storage = GameObject.Find("POIItemStorage") ?? new GameObject("POIItemStorage");
        _free.Clear();
    }

    public static POIItem ActivateItem(Transform parent, FeatureData fd)
    {
        POIItem item = null;
        while (item == null && _free.Count > 0)
        {
            item = _free.Pop();
        }
        if (item == null)
        {
            var labelObject = new GameObject("POIItem");
            item = labelObject.AddComponent<POIItem>();
            item.spriteText = labelObject.AddComponent<SpriteText>();
        }
        item.transform.parent = parent;
        item.transform.localPosition = fd.loc;
        item.transform.localRotation = Quaternion.LookRotation(-fd.loc);
        item.spriteText.Text = Localization.Localize(fd.name);
        // The label spans the feature's own size on each side of its centre.
        float spread = fd.drawSize * Mathf.Rad2Deg;
        item.loc = new Vector3[] { MathEx.LonLatDegToDecart(fd.lon - spread, fd.lat), fd.loc, MathEx.LonLatDegToDecart(fd.lon + spread, fd.lat) };
        item.gameObject.SetActive(true);
        return item;
    }

    public static void DeactivateItem(POIItem item)
    {
        item.gameObject.SetActive(false);
        item.transform.parent = _storage.transform;
        _free.Push(item);
    }
}
