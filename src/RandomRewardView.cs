using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One reward shown as a chest opens: amount, type and, when given, its icon; it goes after the
/// 2.25 s the chest animation gives each reward.
/// </summary>
public class RandomRewardView : MonoBehaviour
{
	public Text txtValue;
	public Text txtType;
	public Image imgIcon;

	public void InitReward(string assetUrl, int value, string type)
	{
		txtValue.text = value.ToString();
		txtType.text = type;
		if (!string.IsNullOrEmpty(assetUrl))
		{
			AssetCache.instance.EnqueueOneResAndWait(assetUrl, assetUrl, (bool success) =>
			{
				if (success)
				{
					imgIcon.sprite = AssetCache.instance.LoadSprite(assetUrl);
				}
			}, false, "reward_" + Path.GetFileName(assetUrl));
		}
		Invoke("Remove", 2.25f);
	}

	void Remove()
	{
		Destroy(gameObject);
	}
}
