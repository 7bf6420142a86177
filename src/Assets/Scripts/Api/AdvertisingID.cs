using System;
using UnityEngine;

namespace Assets.Scripts.Api
{
    /// <summary>
    /// The device's advertising id; where Android can't be asked (off-device) a GUID kept in
    /// PlayerPrefs stands in, so a restart keeps the same id.
    /// </summary>
    public static class AdvertisingID
    {
        static string advertisingId;

        public static void Init()
        {
            try
            {
                AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaClass client = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
                advertisingId = client.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", activity).Call<string>("getId");
            }
            catch (Exception)
            {
                if (!PlayerPrefs.HasKey("_advertising_id"))
                {
                    PlayerPrefs.SetString("_advertising_id", Guid.NewGuid().ToString());
                }
                advertisingId = PlayerPrefs.GetString("_advertising_id");
            }
        }

        public static string getAdvertisingID()
        {
            return advertisingId;
        }
    }
}
