using System.Globalization;
using UnityEngine;

/// <summary>
/// Small helpers shared by the screens.
/// </summary>
public static class Utils
{
    const string LocaleKey = "_locale_code";

    public static string GetLocaleCode()
    {
        return PlayerPrefs.GetString(LocaleKey, string.IsNullOrEmpty(LangaugeList.defaultLang) ? "en" : LangaugeList.defaultLang);
    }

    public static void SetLocaleCode(string code)
    {
        PlayerPrefs.SetString(LocaleKey, code);
    }

    public static string GetLanguageName(string code)
    {
        if (LangaugeList.langaugeList != null && LangaugeList.langaugeList.availables != null)
        {
            foreach (ConfigBig.Item item in LangaugeList.langaugeList.availables)
            {
                if (item.code == code) return item.name;
            }
        }
        return code;
    }

    /// <summary>
    /// "#RRGGBB" or "#RRGGBBAA", e.g. "#FF520080" is orange at half alpha.
    /// </summary>
    public static Color Color(string hex)
    {
        hex = hex.TrimStart('#');
        uint value = uint.Parse(hex, NumberStyles.HexNumber);
        if (hex.Length == 6) value = (value << 8) | 0xFF;
        return new Color((value >> 24) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
    }

    /// <summary>
    /// True on tall screens (iPhone X style, taller than twice the width) that need extra padding.
    /// </summary>
    public static bool CheckIfSeriesX()
    {
        return Screen.width > 0 && (float)Screen.height / Screen.width > 2f;
    }

    public static GameObject Instantiate(GameObject prefab)
    {
        return Object.Instantiate(prefab);
    }

    /// <summary>
    /// Places a native ad prefab (carrying NativeAdView) under parent and starts its ad load.
    /// </summary>
    public static GameObject CreateAd(GameObject prefab, Transform parent, int type)
    {
        GameObject ad = Instantiate(prefab);
        ad.transform.SetParent(parent, false);
        ad.GetComponent<NativeAdView>().LoadAd();
        return ad;
    }
}
