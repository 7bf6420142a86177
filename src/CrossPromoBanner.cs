/*
 * LoadAd remembers the parent and asks CrossPromoInterstitial.LoadPromo for the game, which is
 * stored and announced through OnAdLoaded once its icon is cached. ShowAd then builds the banner
 * from that stored game and cached icon, so it is called only after OnAdLoaded.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The promoted game as a small banner (icon, name) built under a parent; a click opens its store
/// link.
/// </summary>
public static class CrossPromoBanner
{
    public static event Action OnAdLoaded;

    static Transform parent;
    static GetGamePromoResponse.Game game;
    static GameObject banner;

    public static void LoadAd(Transform bannerParent)
    {
        parent = bannerParent;
        CrossPromoInterstitial.LoadPromo(loaded =>
        {
            game = loaded;
            if (OnAdLoaded != null) OnAdLoaded();
        });
    }

    public static void ShowAd()
    {
        // Only one banner exists at a time, so the previous one is destroyed before building.
        DisposeAd();
        // The click handler captures this game, so a later LoadAd does not change where an already
        // shown banner leads.
        GetGamePromoResponse.Game shown = game;
        banner = new GameObject("CrossPromoBanner");
        banner.transform.SetParent(parent, false);
        banner.AddComponent<Image>().sprite = AssetCache.instance.LoadSprite(CrossPromoInterstitial.IconKey(shown));
        banner.AddComponent<Button>().onClick.AddListener(() => CrossPromoInterstitial.OpenPromo(shown));
        GameObject label = new GameObject("Name");
        label.transform.SetParent(banner.transform, false);
        label.AddComponent<Text>().text = shown.name;
    }

    public static void DisposeAd()
    {
        if (banner != null) UnityEngine.Object.Destroy(banner);
        // Set to null either way, so a second DisposeAd call does nothing.
        banner = null;
    }
}
