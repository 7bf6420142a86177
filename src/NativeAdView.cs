using GoogleMobileAds.Api;
using ThirdParty.Mediation;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The native ad prefab's view: asks the mediation for a native ad and shows its headline and
/// body; hides itself when native ads are off.
/// </summary>
public class NativeAdView : MonoBehaviour
{
    public Text headline;
    public Text body;
    public Button button;

    public void LoadAd()
    {
        MediationManager.Instance.OnNativeAdLoadedAdmob += OnAdmobAdLoaded;
        MediationManager.Instance.OnNativeAdLoadedFAN += OnFANAdLoaded;
        if (!MediationManager.Instance.RequestNativeAdLoad(gameObject))
        {
            Unsubscribe();
            gameObject.SetActive(false);
        }
    }

    void OnAdmobAdLoaded(UnifiedNativeAd ad) { Show(ad.GetHeadlineText(), ad.GetBodyText()); }

    void OnFANAdLoaded(AudienceNetwork.NativeAd ad) { Show(ad.Title, ad.Body); }

    void Show(string headlineText, string bodyText)
    {
        headline.text = headlineText;
        body.text = bodyText;
    }

    public void EnableDisableAdClicks(bool value)
    {
        button.interactable = value;
    }

    public void DisposeAd()
    {
        Unsubscribe();
        Destroy(gameObject);
    }

    void Unsubscribe()
    {
        MediationManager.Instance.OnNativeAdLoadedAdmob -= OnAdmobAdLoaded;
        MediationManager.Instance.OnNativeAdLoadedFAN -= OnFANAdLoaded;
    }
}
