using System;
using System.IO;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using ThirdParty.Analytics;
using UnityEngine;

/// <summary>
/// The promoted game from the server, shown as a yes/no popup; yes opens its store link. Also
/// loads and opens the promo for CrossPromoBanner.
/// </summary>
public static class CrossPromoInterstitial
{
    public static Action OnAdLoaded;

    static GetGamePromoResponse.Game game;

    public static void LoadInterstitial()
    {
        LoadPromo(loaded =>
        {
            game = loaded;
            if (OnAdLoaded != null) OnAdLoaded();
        });
    }

    public static bool IsLoaded()
    {
        return game != null;
    }

    public static void ShowInterstitial()
    {
        // An open popup (such as rate-us) is not replaced.
        if (game == null || PopupScreen.instance.PopupState()) return;
        GetGamePromoResponse.Game shown = game;
        PopupScreen.instance.DisplayPopupClickEvent(shown.name, shown.excerpt, (int button) =>
        {
            if (button == 1) OpenPromo(shown);
        }, false);
    }

    /// <summary>
    /// Fetches the promoted game, then its icon into AssetCache (see IconKey); onLoaded runs
    /// once both arrived.
    /// </summary>
    public static void LoadPromo(Action<GetGamePromoResponse.Game> onLoaded)
    {
        CSRequestHelper request = new CSRequestHelper
        {
            Uri = RestApi.getAPI_GetGamePromo(),
            Method = Constants.JSON_GET_METHOD,
            Headers = GameManager.Instance.getGameData().buildAuthDict()
        };
        ClientServerManager.SendServerCall(request, (string response) =>
        {
            GetGamePromoResponse.RootObject reply = JsonUtility.FromJson<GetGamePromoResponse.RootObject>(response);
            if (reply == null || reply.payload == null || reply.payload.game == null)
            {
                Debug.LogWarning("No promoted game: " + response);
                return;
            }
            GetGamePromoResponse.Game loaded = reply.payload.game;
            AssetCache.instance.EnqueueOneResAndWait(IconKey(loaded), loaded.icon, success =>
            {
                if (success) onLoaded(loaded);
            }, false, IconKey(loaded));
        });
    }

    public static string IconKey(GetGamePromoResponse.Game promo)
    {
        return "cross_promo_" + Path.GetFileName(promo.icon);
    }

    public static void OpenPromo(GetGamePromoResponse.Game promo)
    {
        Application.OpenURL(promo.url.android);
        AnalyticsManager.Instance.TrackCrossPromoEvent(promo.url.tracking);
    }
}
