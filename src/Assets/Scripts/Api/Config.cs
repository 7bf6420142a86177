/*
 * Reads settings by key from the configJSON text of GameManager.Instance. The parsed object is
 * cached and parsed again only when that text differs from the last one parsed.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Scripts.Api
{
    /// <summary>
    /// Settings by key from the JSON text of GameManager.configJSON (src/Resources/Settings.json).
    /// </summary>
    public static class Config
    {
        public static Color CHAPTER_TITLE_OVERLAY_COLOR = new Color(0f, 0f, 0f, 0.5f);

        public static bool IS_DEV_MODE { get { return GetConfigBool("devMode"); } }

        static string parsedText;
        static JObject settings;

        static JToken Get(string key)
        {
            // Parsed again only when the text changes (tests swap configJSON).
            string text = GameManager.Instance.configJSON.text;
            // Texts are compared by value, so setting an equal text again does not cause a new
            // parse.
            if (text != parsedText)
            {
                settings = JObject.Parse(text);
                parsedText = text;
            }
            return settings[key];
        }

        public static string GetConfigString(string key)
        {
            JToken value = Get(key);
            // A missing key gives an empty string; a non-string token gives its JSON text.
            return value == null ? string.Empty : value.ToString();
        }

        public static bool GetConfigBool(string key)
        {
            JToken value = Get(key);
            // Only a real JSON boolean true counts; the string "true" gives false.
            return value != null && value.Type == JTokenType.Boolean && (bool)value;
        }
    }
}
