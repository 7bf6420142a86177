/*
 * Keeps one string table for the current language. SharedInstance creates the component on a
 * persistent GameObject on first use, the table is loaded lazily, and a language change clears it
 * so the next lookup reloads it. Lookups return the key itself when it is missing, so untranslated
 * text shows the key instead of failing.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class LocalizationManager : MonoBehaviour
{
	private static LocalizationManager _instance;

    Dictionary<string, string> localTextDictionary;

    private LocalizationManager()
    {

    }

    public static LocalizationManager SharedInstance
    {
        get
        {
            if (_instance == null)
            {
                // The GameObject is created on first access and kept across scene loads, so every
                // caller shares one instance.
                _instance = new GameObject("_LocalizationManager").AddComponent<LocalizationManager>();
                DontDestroyOnLoad(_instance.gameObject);
            }
            return _instance;
        }
    }

	void Awake()
	{
        ActionEvents.OnLanguageChanged += HandleOnLanguageChanged;
	}

    public void LoadDictionary() {
        // LoadDictionary fills the table from AssetCache under game_json_localize_ plus the locale
        // code, and does nothing while a table is already held.
        if (localTextDictionary == null)
        {
            localTextDictionary = AssetCache.instance.GetDictionaryForJSON("game_json_localize_" + Utils.GetLocaleCode());
        }
    }

    public bool IsDictionaryLoaded() {
        return (localTextDictionary != null);
    }

    private Dictionary<string, string> GetDictionaryJSON(string lang_code) {
        TextAsset asset = Resources.Load<TextAsset>("Languages/" + lang_code);
        return JsonConvert.DeserializeObject<Dictionary<string, string>>(asset.text);
    }

    public string GetValueForKey(string key, bool shouldCapitalize = false)
    {
        if (localTextDictionary == null)
        {
            // Without an earlier LoadDictionary call, the table comes from the Languages folder in
            // Resources instead, so the two sources can give different text if their contents
            // differ.
            localTextDictionary = GetDictionaryJSON(Utils.GetLocaleCode());
        }

        if (key != null)
        {
            string returnedValue;
            if (localTextDictionary != null && localTextDictionary.TryGetValue(key, out returnedValue))
            {
                // shouldCapitalize defaults to false here, so callers get the stored casing unless
                // they ask otherwise.
                if (shouldCapitalize) { returnedValue = returnedValue.ToUpper(); }
                return returnedValue;
            }
            else
            {
				Debug.LogWarning("Localization Text for key: " + key + " is missing.");
                // A missing key is logged and returned as is; a null key is logged and returns the
                // literal missing_key.
                return key;
            }
        }
        else
        {
            Debug.LogWarning("Key sent to LocalizationManager.GetValueForKey is null");
            return "missing_key";
        }
    }

	void HandleOnLanguageChanged() {
		// Clearing instead of reloading defers the cost to the next lookup or LoadDictionary call,
		// both of which reload when the table is null.
		localTextDictionary = null;
	}

}
