/*
 * Keeps a fixed pool of Protuberance objects instantiated from the "Protuberance" resource,
 * ProtuberanceCount of them, created in Start. ActivateProto hands out the first idle one and
 * removes it from the idle list, doing nothing when none is idle, and each Protuberance puts
 * itself back through DeactivateProto when its life ends.
 */
using UnityEngine;
using System.Collections.Generic;


public class ProtoStorage : MonoBehaviour
{
  Protuberance[] _allProtos;
  public int ProtuberanceCount = 25;

  List<Protuberance> _inactiveProtos = new List<Protuberance>();

  public void CreateStorage(int count)
  {
    GameObject protoPrefab = (GameObject)Resources.Load("Protuberance");
    _allProtos = new Protuberance[count];

    for (int i = 0; i < _allProtos.Length; i++)
    {
      Protuberance p = ((GameObject)Instantiate(protoPrefab)).GetComponent<Protuberance>();
      // Set before the new object's Start runs, which reparents it under this storage.
      p.protoStorage = this;
      p.transform.parent = transform;
      _inactiveProtos.Add(p);
      _allProtos[i] = p;
    }
  }

  public static ProtoStorage FindOrCreateStorage()
  {
    ProtoStorage s = null;
    s = (ProtoStorage)FindObjectOfType(typeof(ProtoStorage));
    if (s) return s;

    GameObject go = new GameObject("ProtoStorage");
    return go.AddComponent<ProtoStorage>();
  }

  void Start()
  {
    CreateStorage(ProtuberanceCount);
  }

  public void ActivateProto(Color clr, Transform parent)
  {
    if (_inactiveProtos.Count == 0) 
      return;

    _inactiveProtos[0].Activate(clr, parent);
    _inactiveProtos.RemoveAt(0);
  }

  public void DeactivateProto(Protuberance proto)
  {
    _inactiveProtos.Add(proto);
  }
}
