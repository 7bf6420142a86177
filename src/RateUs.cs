using System;
using Assets.Scripts.Api;
using UnityEngine;

/// <summary>
/// Asks to rate the game at most once a day, and opens the store link on yes.
/// </summary>
public class RateUs
{
    private static RateUs _instance;

    public static RateUs SharedInstance
    {
        get
        {
            if (_instance == null) _instance = new RateUs();
            return _instance;
        }
    }

    /// <summary>
    /// While another popup is open it waits for a later call, without counting the day.
    /// </summary>
    public void ShowRateUsOnDayBasis()
    {
        string today = DateTime.Now.ToString("yyyy-MM-dd");
        if (PlayerPrefs.GetString("_rate_us_day", string.Empty) == today || PopupScreen.instance.PopupState())
        {
            return;
        }
        PlayerPrefs.SetString("_rate_us_day", today);
        PopupScreen.instance.DisplayPopupClickEvent(LocalizationManager.SharedInstance.GetValueForKey("RATE_US_TITLE", false),
            LocalizationManager.SharedInstance.GetValueForKey("RATE_US_TEXT", false), (int button) =>
            {
                if (button == 1)
                {
                    Application.OpenURL(Config.GetConfigString("storeLink"));
                }
            }, false);
    }
}
