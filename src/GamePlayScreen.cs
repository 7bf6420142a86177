/*
 * Each answer, continue or typed input goes through Send, which shows the loading panel and calls
 * the wrapper with ShowState as the callback, so every server reply becomes the next shown state.
 * ShowState routes a state to the bank when it carries a consumable bank event, otherwise to
 * GameSceneView and the answer controls, and on to EndOfChapter when it carries a chapter event.
 * isOpenChildObject is shared with the child screens and keeps Escape from opening options over
 * them. LoadCurrentDressing rebuilds the avatar layers from two chained requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Scripts.Api;
using Assets.Scripts.GamePlay;
using ThirdParty.Mediation;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Gameplay screen: shows each state of its wrapper (the scene through GameSceneView, then answer
/// buttons, the input form or the continue button) and opens options, bank and dress-up.
/// </summary>
public class GamePlayScreen : MonoBehaviour
{
	public static GamePlayScreen Instance = null;
	public BaseGameWrapper wrapper;

	/// <summary>
	/// answerButtons and answerTexts are paired by index, so answerTexts must be at least as long
	/// as the buttons that can be shown.
	/// </summary>
	public Button[] answerButtons;
	public Text[] answerTexts;
	public Button btnContinue;
	public GameObject inputForm;
	public Text textInputLabel;
	public InputField inputField;
	public Transform avatar;

	/// <summary>
	/// While true a child screen (options, bank, dress-up) owns Back; it clears through
	/// UpdateOpenChildObject.
	/// </summary>
	public static bool isOpenChildObject = false;
	/// <summary>
	/// The layers of the avatar now shown, kept so LoadCurrentDressing can destroy them before
	/// rebuilding.
	/// </summary>
	List<GameObject> avatarLayers = new List<GameObject>();

	void Awake()
	{
		Instance = this;
		wrapper = new StoryGameWrapper();
		EnableDisableObject(false);
	}

	public void EnableDisableObject(bool value)
	{
		gameObject.SetActive(value);
	}

	public void CustomInit(int chapterId, string title, string desc)
	{
		// Showing GameSceneView also runs GamePlayPhoneCall.CustomInit.
		GameSceneView.instance.EnableDisable(true);
		MediationManager.Instance.ShowBanner();
		ShowState(wrapper.GetInitialGamePlayScreenState());
	}

	public void CustomDone()
	{
		isOpenChildObject = false;
		GamePlayPhoneCall.instance.CustomInit();
	}

	void Update()
	{
		// Escape opens options only when no child screen and no popup is open.
		if (Input.GetKeyDown(KeyCode.Escape) && !isOpenChildObject && !PopupScreen.instance.PopupState())
		{
			OptionsClickEvent();
		}
	}

	public void UpdateOpenChildObject()
	{
		isOpenChildObject = false;
		Assets.Scripts.DressUp.DressUpScreen.isOpenChildObject = false;
	}

	/// <summary>
	/// A "consumable" bank event (the choice costs more energy than the avatar has) opens the bank
	/// and keeps the shown state; a chapter event ends the chapter.
	/// </summary>
	void ShowState(GamePlayScreenState state)
	{
		LoadingPanel.instance.EnableDisableObject(false);
		// Checked before anything is drawn, so the scene and buttons keep the previous state while
		// the bank is open.
		if (state.events != null && state.events.bank == "consumable")
		{
			BankClickEvent();
			return;
		}
		GameSceneView.instance.ShowState(state);
		bool ended = state.events != null && state.events.chapter != null;
		// An ending state shows no answers; with three answers and four buttons, buttons 0 to 2
		// show and button 3 is hidden.
		int answers = ended ? 0 : state.answers.Count;
		for (int i = 0; i < answerButtons.Length; i++)
		{
			answerButtons[i].gameObject.SetActive(i < answers);
			if (i < answers)
				answerTexts[i].text = state.answers[i].text;
		}
		bool typed = !ended && state.input != null;
		inputForm.SetActive(typed);
		if (typed)
		{
			textInputLabel.text = state.input.label;
			// Cleared so text typed for an earlier input is not sent again.
			inputField.text = string.Empty;
		}
		// Continue shows only when there is neither an answer nor an input and the chapter goes
		// on.
		btnContinue.gameObject.SetActive(!ended && answers == 0 && !typed);
		if (ended)
		{
			// A missing next chapter is passed as -1.
			EndOfChapter.Instance.nextChapterValue = state.events.chapter.next != null ? state.events.chapter.next.id : -1;
			EndOfChapter.Instance.OnChapterEnded();
		}
	}

	void Send(Action call)
	{
		AudioManager.Instance.PlayButtonClickedSound();
		// Stays up until ShowState hides it when the reply arrives.
		LoadingPanel.instance.EnableDisableObject(true, true);
		call();
	}

	public void AnswerClickEvent(int index)
	{
		Send(() => wrapper.SendAnswer(index, ShowState));
	}

	public void ContinueClickEvent()
	{
		Send(() => wrapper.SendAnswer(ShowState));
	}

	public void SendInputClickEvent()
	{
		// Trimmed; blank input sends no request.
		string text = inputField.text.Trim();
		if (text.Length > 0)
		{
			Send(() => wrapper.SendInputString(text, ShowState));
		}
	}

	public void OptionsClickEvent()
	{
		// Set before opening, so Escape on this screen does not also open options behind the child
		// screen.
		isOpenChildObject = true;
		AudioManager.Instance.PlayButtonClickedSound();
		GameOptionsScreen.instance.OpenSettingsScreen();
	}

	public void BankClickEvent()
	{
		isOpenChildObject = true;
		AudioManager.Instance.PlayButtonClickedSound();
		InAppPurchaseScreen.instance.OpenBankScreen(true);
	}

	public void DressUpClickEvent()
	{
		isOpenChildObject = true;
		AudioManager.Instance.PlayButtonClickedSound();
		Assets.Scripts.DressUp.DressUpScreen.instance.OpenDressUpScreen(true);
	}

	/// <summary>
	/// Rebuilds the avatar from the worn bodies then clothes (later layers on top), each drawn with
	/// its shop item's image.
	/// </summary>
	public void LoadCurrentDressing()
	{
		// The shop list is fetched first because worn items carry only ids, and the shop items
		// give the layer images.
		StoryGameWrapper.Send(RestApi.getAPI_DressUp_ItemsAllShop(), "GET", null, (string shopResponse) =>
		{
			var shop = JsonUtility.FromJson<Assets.Scripts.poco.DressUpItemsAllShop.RootObject>(shopResponse);
			if (!StoryGameWrapper.IsValid(shop, nameof(RestApi.getAPI_DressUp_ItemsAllShop)))
				return;
			StoryGameWrapper.Send(RestApi.getAPI_DressUp_GetItemAvatar(), "GET", null, (string response) =>
			{
				var worn = JsonUtility.FromJson<Assets.Scripts.poco.DressUpCurrentAvatar.RootObject>(response);
				if (!StoryGameWrapper.IsValid(worn, nameof(RestApi.getAPI_DressUp_GetItemAvatar)))
					return;
				// Old layers are removed only once both replies are valid, so a failed request
				// keeps the current avatar.
				foreach (GameObject layer in avatarLayers)
					Spawner.Destroy(layer);
				avatarLayers.Clear();
				// Bodies come before clothes and each layer is appended as the avatar's last
				// child, so clothes are drawn over bodies.
				var wornItems = new List<Assets.Scripts.poco.DressUpCurrentAvatar.Item>(worn.payload.bodies);
				wornItems.AddRange(worn.payload.dressup);
				foreach (var wornItem in wornItems)
				{
					// A worn id missing from the shop list is skipped and makes no layer.
					var item = shop.payload.items.Find(x => x.id == wornItem.id);
					if (item == null)
						continue;
					GameObject layer = Spawner.Spawn("BodyElement");
					layer.transform.SetParent(avatar);
					// Set after SetParent, which keeps the world transform, so the layer sits at
					// the avatar's origin at unit scale.
					layer.transform.localScale = Vector3.one;
					layer.transform.localPosition = Vector3.zero;
					Image img = layer.GetComponent<Image>();
					// Hidden until its image is cached, so a failed download leaves the layer
					// hidden.
					img.enabled = false;
					avatarLayers.Add(layer);
					AssetCache.instance.EnqueueOneResAndWait(item.media.image, item.media.image, (bool done) =>
					{
						img.sprite = AssetCache.instance.LoadSprite(item.media.image);
						img.enabled = done;
					}, false, "image_" + Path.GetFileName(item.media.image));
				}
			});
		});
	}
}
