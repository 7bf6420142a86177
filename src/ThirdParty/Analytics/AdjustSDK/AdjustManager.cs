/*
 * Wraps the Adjust SDK. A lazily created singleton adds an Adjust component set to start manually.
 * Init then starts the SDK with the app token from game config. The tracking calls send either
 * named events or purchase events with revenue.
 */
using UnityEngine;
using com.adjust.sdk;
using Assets.Scripts.Api;

namespace ThirdParty.Analytics.AdjustSDK
{
	public class AdjustManager : MonoBehaviour
	{
		private Adjust adjust;

		private static AdjustManager _instance;
		public static AdjustManager SharedInstance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new GameObject("_AdjustManager").AddComponent<AdjustManager>();
					// Requires an AnalyticsManager in the scene: FindObjectOfType returns null
					// otherwise, and reading transform then throws. Being parented there, this
					// object also lives and dies with it.
					_instance.transform.parent = FindObjectOfType<AnalyticsManager>().transform;
					_instance.adjust = _instance.gameObject.AddComponent<Adjust>();
					// Stops the component from starting on its own, so nothing is tracked until
					// Init calls Adjust.start.
					_instance.adjust.startManually = true;
				}
				return _instance;
			}
		}

		
		public void Init()
		{
			var appToken = GameManager.Instance.getGameData().GetBigConfig().payload.game.plugins.adjust.appToken;
			// Dev mode picks the Sandbox environment with verbose logs; otherwise the Production
			// environment logs errors only.
			AdjustEnvironment environment = Config.IS_DEV_MODE ? AdjustEnvironment.Sandbox : AdjustEnvironment.Production;
			AdjustLogLevel logLevel = Config.IS_DEV_MODE ? AdjustLogLevel.Verbose : AdjustLogLevel.Error;

			AdjustConfig adjustConfig = new AdjustConfig(appToken, environment);
			adjustConfig.setLogLevel(logLevel);
			// Routes SDK log messages into the Unity console.
			adjustConfig.setLogDelegate(msg => Debug.Log(msg));
			Adjust.start(adjustConfig);
		}

		public void TrackEvent(string eventToken)
		{
			// Null or empty tokens are dropped instead of creating an event.
			if (!string.IsNullOrEmpty(eventToken))
			{
				Adjust.trackEvent(new AdjustEvent(eventToken));
			}
		}

		public void TrackPurchaseEvent(double price, string currency)
		{
			// The purchase token comes from the same config chain as the app token. Unlike
			// TrackEvent, there is no empty check before sending.
			var e = new AdjustEvent(GameManager.Instance.getGameData().GetBigConfig().payload.game.plugins.adjust.eventToken.purchase);
			e.setRevenue(price, currency);
			Adjust.trackEvent(e);
		}
	}
}
