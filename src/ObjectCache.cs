using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawner's pool of one prefab: cacheSize inactive copies made up front; an inactive copy is
/// handed out again, and one more is made when all are in use.
/// </summary>
[Serializable]
public class ObjectCache
{
    public GameObject prefab;
    public int cacheSize = 10;

    private List<GameObject> objects = new List<GameObject>();

    public void Initialize()
    {
        for (int i = 0; i < cacheSize; i++)
        {
            objects.Add(CreateCopy());
        }
    }

    GameObject CreateCopy()
    {
        GameObject copy = UnityEngine.Object.Instantiate(prefab);
        copy.SetActive(false);
        copy.name = prefab.name;
        return copy;
    }

    public GameObject GetNextObjectInCache()
    {
        foreach (GameObject pooled in objects)
        {
            if (pooled != null && !pooled.activeSelf) return pooled;
        }
        GameObject added = CreateCopy();
        objects.Add(added);
        return added;
    }
}
