using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A dress-up item button: its icon, worn and owned marks, and price.
/// </summary>
public class ButtonCloth : MonoBehaviour
{
	public Image imgIcon;
	public GameObject wornMark;
	public GameObject ownedMark;
	public Text txtPrice;

	public Assets.Scripts.poco.DressUpItemsAllShop.Item Item { get; set; }

	string iconUrl;

	/// <summary>
	/// The URL is the cache key, as DressUpScreen loads the icon again by it.
	/// </summary>
	public void SetImage(string iconUrl)
	{
		this.iconUrl = iconUrl;
		imgIcon.enabled = false;
		AssetCache.instance.EnqueueOneResAndWait(iconUrl, iconUrl, (bool success) =>
		{
			// A pooled button may show another item by the time the icon arrives.
			if (success && this.iconUrl == iconUrl)
			{
				imgIcon.sprite = AssetCache.instance.LoadSprite(iconUrl);
				imgIcon.enabled = true;
			}
		}, false, "icon_" + Path.GetFileName(iconUrl));
	}

	public void UpdateData(bool isWorn, bool isOwned)
	{
		wornMark.SetActive(isWorn);
		ownedMark.SetActive(isOwned);
	}

	public void SetPrice(bool isOwned, int price)
	{
		txtPrice.gameObject.SetActive(!isOwned);
		txtPrice.text = price.ToString();
		ownedMark.SetActive(isOwned);
	}
}
