// Stand-in for Unity's storage and data services: PlayerPrefs (kept in a JSON file under
// Application.persistentDataPath), JsonUtility (Newtonsoft.Json over public fields), Resources and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        internal static Dictionary<string, object> data;
        static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, object> Data => data ??= System.IO.File.Exists(File)
            ? JsonConvert.DeserializeObject<Dictionary<string, object>>(System.IO.File.ReadAllText(File), JsonUtility.settings) : new Dictionary<string, object>();

        /// <summary>
        /// Each set, and each delete that removes a key, rewrites the whole file at once, whereas
        /// Unity keeps changes in memory until PlayerPrefs.Save is called or the application quits.
        /// </summary>
        static void Set(string key, object value) { Data[key] = value; Save(); }
        static void Save() => System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(Data, Formatting.Indented));

        public static void SetString(string key, string value) => Set(key, value);
        public static void SetInt(string key, int value) => Set(key, value);
        public static string GetString(string key, string defaultValue = "") => Data.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => Data.TryGetValue(key, out var v) && (v is long || v is int) ? Convert.ToInt32(v) : defaultValue;
        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static void DeleteKey(string key) { if (Data.Remove(key)) Save(); }
    }

    public static class JsonUtility
    {
        // Like Unity's serializer: public fields only, no properties.
        class FieldsOnly : DefaultContractResolver
        {
            /// <summary>
            /// Private fields marked [SerializeField], which Unity's serializer includes, are
            /// skipped here.
            /// </summary>
            protected override List<MemberInfo> GetSerializableMembers(Type t) =>
                t.GetFields(BindingFlags.Instance | BindingFlags.Public).Cast<MemberInfo>().ToList();
        }
        internal static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly(), DateParseHandling = DateParseHandling.None };

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return default;
            // Malformed JSON gives the type's default here, whereas Unity's JsonUtility.FromJson
            // throws an ArgumentException.
            try { return JsonConvert.DeserializeObject<T>(json, settings); }
            catch (JsonException) { return default; }
        }
        public static string ToJson(object obj, bool prettyPrint = false) =>
            JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public static class Resources
    {
        internal static Dictionary<string, Object> cache = new Dictionary<string, Object>();

        // Files under <app dir>/Resources: TextAsset from .json/.txt, Sprite/Texture2D from .png; GameObjects the host registered.
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(GameObject)) return EngineLoop.prefabs.TryGetValue(path, out var p) ? (T)(Object)p : null;
            string key = typeof(T).Name + ":" + path;
            if (cache.TryGetValue(key, out var hit)) return (T)hit;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            Object result = null;
            if (typeof(T) == typeof(TextAsset))
            {
                var f = new[] { ".json", ".txt" }.Select(e => file + e).FirstOrDefault(File.Exists);
                if (f != null) result = new TextAsset(File.ReadAllText(f));
            }
            else if ((typeof(T) == typeof(Sprite) || typeof(T) == typeof(Texture2D)) && File.Exists(file + ".png"))
            {
                var tex = new Texture2D(2, 2);
                tex.LoadImage(File.ReadAllBytes(file + ".png"));
                result = typeof(T) == typeof(Texture2D) ? tex : Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }
            if (result is null) return null;
            result.name = Path.GetFileName(path);
            cache[key] = result;
            return (T)result;
        }
    }
}
