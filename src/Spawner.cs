using System.Collections;
using UnityEngine;
using System;

public class Spawner : MonoBehaviour
{
	public static Spawner spawner;

	public ObjectCache[] caches;

	public Hashtable activeCachedObjects;

	/// <summary>
	/// Sets the static instance; with several Spawners, the last one to wake replaces it.
	/// </summary>
	void Awake()
	{
		spawner = this;

		int totalCacheSize = 0;
		// Init all caches
		for (int j = 0; j < caches.Length; j++) {
			caches[j].Initialize(); // Init each cache
			totalCacheSize += caches[j].cacheSize;
		}

		// Capacity is the total of all cache sizes, e.g. caches of 10 and 5 give 15.
		activeCachedObjects = new Hashtable(totalCacheSize);
	}

	public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		ObjectCache cacheToUse = null;

		// Check if our spawner exists in the current scene
		if (spawner)
		{
			// Find the cache corresponding to the prefab we want to spawn
			for (int i = 0; i < spawner.caches.Length; i++)
			{
				// There is no break, so if two caches share a prefab, the later one is used.
				if (spawner.caches[i].prefab == prefab) cacheToUse = spawner.caches[i];
			}
		}

		if (cacheToUse == null)
		{

			// Objects made here are never recorded, so Destroy removes them for real.
			return Instantiate(prefab, position, rotation);
		}

		// Get the next object from the cache
		GameObject spawnedObject = cacheToUse.GetNextObjectInCache();

		// Set the position and rotation
		spawnedObject.transform.position = position;
		// The pose is set before activation so that enable handlers see the new place.
		spawnedObject.transform.rotation = rotation;

		// Activate the object
		spawnedObject.SetActive(true);

		// Add it to the hashtable
		spawner.activeCachedObjects[spawnedObject] = true;

		return spawnedObject;
	}

	/// <summary>
	/// Matches by prefab name and leaves the pooled object where it was last placed.
	/// </summary>
	public static GameObject Spawn(string prefabName)
	{
		ObjectCache cacheToUse = null;

		// Check if our spawner exists in the current scene
		if (spawner)
		{
			// Find the cache corresponding to the prefab we want to spawn
			for (int i = 0; i < spawner.caches.Length; i++)
			{
				if (spawner.caches[i].prefab.name == prefabName) cacheToUse = spawner.caches[i];
			}
		}

		// Get the next object from the cache
		GameObject spawnedObject = cacheToUse.GetNextObjectInCache();

		// Activate the object
		spawnedObject.SetActive(true);

		// Add it to the hashtable
		spawner.activeCachedObjects[spawnedObject] = true;

		return spawnedObject;
	}

	// Static function to destroy an object and return it to the cache
	public static void Destroy(GameObject objectToDestroy)
	{
		// Check that our Spawner exists and
		// the objectToDestroy is in our Spawner's record of active objects
		if (spawner
			&& spawner.activeCachedObjects.ContainsKey(objectToDestroy))
		{
			// Set objectToDestroy to false
			objectToDestroy.SetActive(false);

			// Remove it from our Spawner's record of active objects
			spawner.activeCachedObjects[objectToDestroy] = false;
		}
		else
		{
			// Get rid of it in the normal way
			UnityEngine.Object.Destroy(objectToDestroy);
		}
	}
}
