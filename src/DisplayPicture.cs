/*
 * Shows one gallery picture. A locked picture gets a black tint and lock icon and is not
 * downloaded. An unlocked one has its media fetched through AssetCache under "picture_ui_back_"
 * plus the URL's file name, then becomes the tile sprite with a matching aspect ratio. A click
 * puts the same cached sprite into the screen's image viewer and shows it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DisplayPicture : MonoBehaviour 
{
	//Declaring Object in Inspector
	public Text txtName;
	public AspectRatioFitter aspectRatio;

	private string imageUrl;
	public Image imgGameBg;
	public Image imgLock;

	public void DisplayPictureData(PicturePageResponse.Items item)
	{
		txtName.text = item.name;

		// Only unlocked pictures store imageUrl and start a download.
		if (item.unlocked)
		{
			imgLock.gameObject.SetActive(false);
			imgGameBg.color = Color.white;

			imageUrl = item.media;
			_DownloadPictureData();
		}

		else
		{
			imgGameBg.color = Color.black;
			imgLock.gameObject.SetActive(true);
		}
	}

	void _DownloadPictureData()
	{
		string pictureKey = "picture_ui_back_" + System.IO.Path.GetFileName(imageUrl);

		Dictionary<string, Asset> resources = new Dictionary<string, Asset>
		{
			{pictureKey, new Asset{ srcUrl = imageUrl, isExpirable = false} }
		};
			
		AssetCache.instance.EnqueueResAndWait(resources, OnImagesLoaded);
	}

	void OnImagesLoaded(bool success)
	{
		if (!success)
		{
			// A failed download offers a retry that requests the same URL again.
			GameManager.Instance.Response_ErrorRetry(0, () =>
			{
				_DownloadPictureData();
			});
			return;
		}

		string pictureKey = "picture_ui_back_" + System.IO.Path.GetFileName(imageUrl);

		imgGameBg.sprite = AssetCache.instance.LoadSprite(pictureKey);

		// Width over height; an 800x600 picture gives 1.33.
		aspectRatio.aspectRatio = (float)imgGameBg.sprite.texture.width / (float)imgGameBg.sprite.texture.height;
	}

	public void ImageViewClickEvent()
	{
		string pictureKey = "picture_ui_back_" + System.IO.Path.GetFileName(imageUrl);
		// The sprite is reloaded from the cache by the same key as the tile, so it needs the
		// download to have finished.
		PicturePageScreen.instance.imageView.sprite = AssetCache.instance.LoadSprite(pictureKey);

		aspectRatio.aspectRatio = (float)PicturePageScreen.instance.imageView.sprite.texture.width / (float)PicturePageScreen.instance.imageView.sprite.texture.height;

		PicturePageScreen.instance.imageView.transform.parent.gameObject.SetActive(true);
	}
}
