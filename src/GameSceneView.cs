using Assets.Scripts.GamePlay;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Draws a gameplay state: the place's picture, then one row per element that has a line (with the
/// speaker's name for speakers); a phone element brings in the phone call.
/// </summary>
public class GameSceneView : MonoBehaviour
{
	public static GameSceneView instance = null;
	public Image imgBackground;
	public GameObject[] rows;
	public Text[] speakerTexts;
	public Text[] lineTexts;

	void Awake()
	{
		instance = this;
		EnableDisable(false);
	}

	public void EnableDisable(bool value)
	{
		gameObject.SetActive(value);
		if (value)
		{
			GamePlayPhoneCall.instance.CustomInit();
		}
	}

	public void ShowState(GamePlayScreenState state)
	{
		// The place picture was downloaded under its token when the chapter started.
		Sprite sprite = state.place != null ? AssetCache.instance.LoadSprite(state.place.token) : null;
		imgBackground.sprite = sprite != null ? sprite : Resources.Load<Sprite>("Default/chapter-background");

		bool phone = false;
		int row = 0;
		foreach (ChapterDataResponse.Element el in state.elements)
		{
			phone |= el.type == "phone";
			if (el.texts == null || el.texts.a0 == null || row >= rows.Length)
				continue;
			speakerTexts[row].gameObject.SetActive(el.speaker);
			speakerTexts[row].text = el.speaker ? el.name : string.Empty;
			lineTexts[row++].text = el.texts.a0.text;
		}
		for (int i = 0; i < rows.Length; i++)
		{
			rows[i].SetActive(i < row);
		}

		if (phone)
			GamePlayPhoneCall.instance.ShowPhoneInAnim();
		else
			GamePlayPhoneCall.instance.HidePhoneOutAnim();
	}
}
