using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Proyecto26;
using UnityEngine;

/// <summary>
/// Downloads assets to files under Application.persistentDataPath and reads them back by key.
/// A file already there is not fetched again unless it is expirable and older than a day.
/// </summary>
public class AssetCache : MonoBehaviour
{
    public static AssetCache instance;

    static readonly TimeSpan ExpireAfter = TimeSpan.FromDays(1);

    readonly Dictionary<string, string> localNames = new Dictionary<string, string>();

    static string CacheDir { get { return Path.Combine(Application.persistentDataPath, "AssetCache"); } }

    void Awake()
    {
        instance = this;
    }

    string LocalPath(string key)
    {
        string name;
        if (!localNames.TryGetValue(key, out name)) name = key;
        foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
        return Path.Combine(CacheDir, name.Replace(':', '_'));
    }

    /// <summary>
    /// Downloads one by one; onProgress gets (key, number done, count). onDone(false) when any failed.
    /// </summary>
    public void EnqueueResAndWait(Dictionary<string, Asset> assets, Action<bool> onDone, Action<string, int, int> onProgress = null)
    {
        DownloadFrom(new List<KeyValuePair<string, Asset>>(assets), 0, true, onDone, onProgress);
    }

    void DownloadFrom(List<KeyValuePair<string, Asset>> assets, int index, bool allDone, Action<bool> onDone, Action<string, int, int> onProgress)
    {
        if (index == assets.Count)
        {
            onDone(allDone);
            return;
        }
        Download(assets[index].Key, assets[index].Value, success =>
        {
            if (onProgress != null) onProgress(assets[index].Key, index + 1, assets.Count);
            DownloadFrom(assets, index + 1, allDone && success, onDone, onProgress);
        });
    }

    public void EnqueueOneResAndWait(string key, string srcUrl, Action<bool> onDone, bool isExpirable, string forceLocalFileName)
    {
        Download(key, new Asset { srcUrl = srcUrl, isExpirable = isExpirable, forceLocalFileName = forceLocalFileName }, onDone);
    }

    void Download(string key, Asset asset, Action<bool> onDone)
    {
        localNames[key] = asset.forceLocalFileName ?? key;
        string path = LocalPath(key);
        if (File.Exists(path) && !(asset.isExpirable && DateTime.UtcNow - File.GetLastWriteTimeUtc(path) > ExpireAfter))
        {
            onDone(true);
            return;
        }
        bool stored = false;
        RestClient.Get(new RequestHelper { Uri = asset.srcUrl }).Then(response =>
        {
            Directory.CreateDirectory(CacheDir);
            File.WriteAllBytes(path, response.Data);
            stored = true;
            onDone(true);
        }).Catch(error =>
        {
            Debug.LogWarning("AssetCache: " + asset.srcUrl + " failed: " + error.Message);
            // A failure after storing was thrown by onDone itself, so it is not reported twice.
            if (!stored) onDone(false);
        });
    }

    public Sprite LoadSprite(string key)
    {
        string path = LocalPath(key);
        if (!File.Exists(path)) return null;
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(File.ReadAllBytes(path));
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// A flat JSON object {key: text}; null when the file is not cached.
    /// </summary>
    public Dictionary<string, string> GetDictionaryForJSON(string key)
    {
        string path = LocalPath(key);
        return File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : null;
    }

    public void ClearAllCache()
    {
        if (Directory.Exists(CacheDir)) Directory.Delete(CacheDir, true);
    }
}
