/*
 * Shows a promotion tile for another game: button text, a downloaded background and logo, and a
 * link to its Android store page. Both images are fetched through AssetCache under local names
 * built from a prefix and the file name of each URL. OnImagesLoaded rebuilds those names from the
 * stored URLs, so the fields must not change between the request and the callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DisplayOurGame : MonoBehaviour 
{
	public Text txtButtonTitle;

	public Image imgGameBg;
	public Image imgGameLogo;

	public AspectRatioFitter aspectRatio;
	public AspectRatioFitter aspectRatioLogo;

	string url;

	private string imageUrl;
	private string logoUrl;

	string gameName;

	public void DisplayOurGameData(OurGamesResponse.Items item)
	{
		txtButtonTitle.text = item.button;
		imageUrl = item.asset.src;
		logoUrl = item.logo;
		gameName = item.name;
		url = item.store.android;

		// For a source ending in "/img/banner.png" the name is "promote_ui_back_banner.png";
		// forceLocalFileName stores the file under that same name, so LoadSprite finds it by it.
		string promoteGfxName = "promote_ui_back_" + System.IO.Path.GetFileName(imageUrl);
		string promoteGfxLogo = "promote_ui_logo_" + System.IO.Path.GetFileName(logoUrl);

		_downloadPromoGfx(promoteGfxName, promoteGfxLogo);
	}

	void _downloadPromoGfx(string promoteGfxName, string promoteGfxLogo)
	{
		// Both assets are marked not expirable, and one callback fires for the pair.
		Dictionary<string, Asset> resources = new Dictionary<string, Asset>
		{
			{promoteGfxName, new Asset{ srcUrl = imageUrl, isExpirable = false, forceLocalFileName = promoteGfxName } },
			{promoteGfxLogo, new Asset{ srcUrl = logoUrl, isExpirable = false, forceLocalFileName = promoteGfxLogo } }
		};

		AssetCache.instance.EnqueueResAndWait(resources, OnImagesLoaded);
	}

	void OnImagesLoaded(bool success)
	{
		if (!success)
		{
			// On failure the player can retry, which rebuilds both names from the URLs and
			// requests both images again.
			GameManager.Instance.Response_ErrorRetry(0, () =>
			{
				string promoteGfxName = "promote_ui_back_" + System.IO.Path.GetFileName(imageUrl);
				string promoteGfxLogo = "promote_ui_logo_" + System.IO.Path.GetFileName(logoUrl);

				_downloadPromoGfx(promoteGfxName, promoteGfxLogo);
			});
			return;
		}

		//load the promotion sprite
		string localPromoGfx = "promote_ui_back_" + System.IO.Path.GetFileName(imageUrl);
		imgGameBg.sprite = AssetCache.instance.LoadSprite(localPromoGfx);
		// The ratio is set only when the sprite loaded, since a missing sprite has no texture to
		// measure; a 1920x1080 image gives 1.78.
		if(imgGameBg.sprite != null)
		{
			// Width over height, as the fitter expects; a 1920x1080 image gives 1.78.
			aspectRatio.aspectRatio = (float)imgGameBg.sprite.texture.width / (float)imgGameBg.sprite.texture.height;
		}

		//load the promotion gfx logo
		string localPromoGfxLogo = "promote_ui_logo_" + System.IO.Path.GetFileName(logoUrl);
		imgGameLogo.sprite = AssetCache.instance.LoadSprite(localPromoGfxLogo);
		if(imgGameLogo.sprite != null)
		{
			aspectRatioLogo.aspectRatio = (float)imgGameLogo.sprite.texture.width / (float)imgGameLogo.sprite.texture.height;
		}
	}

	public void DicoverButtonClickEvent()
	{
		ThirdParty.Analytics.AnalyticsManager.Instance.TrackContentEvent("tap_promote", gameName);
		// The click is logged under the game's name before the store URL opens.
		Application.OpenURL(url);
	}
}
