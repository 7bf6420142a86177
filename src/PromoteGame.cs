/*
 * Keeps one promote entry and shows the block only while that entry and its item exist, whatever
 * the caller asks. DisplayPromoteData stores the entry, fills the texts and requests the art
 * through AssetCache. The image is applied only if the entry is still the current one when the
 * download finishes. Logging out clears the entry and hides the block.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The promote block of the chapter list: the promoted game with its art, opening its store link.
/// </summary>
public class PromoteGame : MonoBehaviour
{
	public static PromoteGame instance;

	public Text txtName;
	public Text txtButtonTitle;
	public Image imgGameBg;
	public AspectRatioFitter aspectRatio;

	ChaptersGroupResponse.Promote promote;

	void Awake()
	{
		instance = this;
		ActionEvents.OnLogoutPlayer += OnLogoutPlayer;
		EnableDisableObject(false);
	}

	void OnLogoutPlayer()
	{
		promote = null;
		EnableDisableObject(false);
	}

	/// <summary>
	/// Shows the block only while there is a promoted game.
	/// </summary>
	public void EnableDisableObject(bool value)
	{
		gameObject.SetActive(value && promote != null && promote.item != null);
	}

	public void DisplayPromoteData()
	{
		EnableDisableObject(true);
	}

	public void DisplayPromoteData(ChaptersGroupResponse.Promote promote)
	{
		this.promote = promote;
		if (promote != null && promote.item != null)
		{
			txtName.text = promote.item.name;
			txtButtonTitle.text = promote.item.button;
			string imageUrl = promote.item.asset.src;
			// The cache name comes from the URL's file name, so ".../art/hero.png" is kept as
			// "promote_ui_back_hero.png".
			string localGfx = "promote_ui_back_" + Path.GetFileName(imageUrl);
			AssetCache.instance.EnqueueOneResAndWait(localGfx, imageUrl, (bool success) =>
			{
				// A newer entry set during the download makes this one stale, so its image is
				// dropped.
				if (success && this.promote == promote)
				{
					imgGameBg.sprite = AssetCache.instance.LoadSprite(localGfx);
					// Fits the frame to the picture; a 1200×600 texture gives 2.
					aspectRatio.aspectRatio = (float)imgGameBg.sprite.texture.width / (float)imgGameBg.sprite.texture.height;
				}
			}, false, localGfx);
		}
		DisplayPromoteData();
	}

	public void PromoteClickEvent()
	{
		ThirdParty.Analytics.AnalyticsManager.Instance.TrackContentEvent("tap_promote", promote.item.name);
		Application.OpenURL(promote.item.store.android);
	}
}
