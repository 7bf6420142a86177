/*
 * Drives an avatar dress-up screen. On opening it slides in and fetches three things in parallel:
 * the shop's items, its categories with their icons, and the ids the player owns. Only when all
 * three have arrived does it prune empty categories, fetch the avatar's current outfit and build
 * the category bar. The outfit lives in two id lists, bodies and clothes, and every edit passes
 * through them; the avatar is redrawn from them as stacked image layers. Clicking a shop item
 * wears it if owned, or buys it for energy (optionally after a rewarded video) and then wears it.
 * Closing slides the screen out and then saves both lists to the server, whose reply replaces
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using ThirdParty.Mediation;
using ThirdParty.Analytics;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using Assets.Scripts.poco.DressUpAddItemAvatar;
using Assets.Scripts.poco.DressUpBuyingItems;
using Assets.Scripts.poco.DressUpCategoriesAllShop;
using Assets.Scripts.poco.DressUpCurrentAvatar;
using Assets.Scripts.poco.DressUpItemsAllShop;
using Assets.Scripts.poco.DressUpItemsAlreadyBought;

namespace Assets.Scripts.DressUp {

	/// <summary>
	/// Single screen instance reached through the static instance field; Awake sets that field and
	/// then deactivates the GameObject, so the screen starts hidden until OpenDressUpScreen is
	/// called.
	/// </summary>
	class DressUpScreen : MonoBehaviour {

		/// <summary>
		/// Set in Awake and replaced by whichever instance wakes last; other screens use it to
		/// reach this one.
		/// </summary>
		public static DressUpScreen instance = null;

		private RectTransform rectTransform;
		[SerializeField] private CanvasGroup clothItemsCanvasGroup;

		/// <summary>
		/// Off-screen anchored position 400 units below the resting position at y 0; the open and
		/// close tweens move between the two.
		/// </summary>
		private Vector2 hiddenPosition = new Vector2(0.0f, -400.0f);

		/// <summary>
		/// Both zoom targets are captured once, on the first enable, from the avatar body's layout
		/// position. Later enables keep the first values.
		/// </summary>
		private Vector2 zoomOutPos;
		private Vector2 zoomInPos;
		private bool wasInit = false;

		[SerializeField] private RectTransform avatarRectTransform;
		[SerializeField] private Image avatarBody;
		/// <summary>
		/// Per-avatar scale factor from the current-dressing response; every avatar layer is scaled
		/// by 1.7 times this value.
		/// </summary>
		private float scaleRatio;
		private Image[] avatarBodyElements;
		private Image[] avatarClothElements;
		/// <summary>
		/// Layer objects spawned for the avatar; they are destroyed before each redraw so layers
		/// never accumulate.
		/// </summary>
		private List<GameObject> spawnAvatarObjects = new List<GameObject>();

		[SerializeField] private GameObject panelItemTypeScrollRect;
		[SerializeField] private GameObject panelClothSelectScrollRect;
		/// <summary>
		/// Tracks whether the avatar is zoomed in; ZoomIn and ZoomOut are the only writers.
		/// </summary>
		private bool isZoomIn;
		[SerializeField] private CanvasGroup canvasGroup;

		[SerializeField] private Image arrowLeft;
		[SerializeField] private Image arrowRight;
		[SerializeField] private Text headerText;

		/// <summary>
		/// Item buttons for the current view and category buttons; the category list has a fixed
		/// layout that MarkCategoryAsCurrent relies on: index 0 is the outfit button, then one per
		/// body category, then one per cloth category.
		/// </summary>
		private List<GameObject> spawnItemsObjects = new List<GameObject>();
		private List<GameObject> spawnCategoriesObjects = new List<GameObject>();


		private Assets.Scripts.poco.DressUpItemsAllShop.RootObject itemsAllShop;
		/// <summary>
		/// Ids the player already owns; it decides between wearing, buying for free and asking for
		/// energy in OnItemClick.
		/// </summary>
		private List<int> itemsOwned = new List<int>();
		private Assets.Scripts.poco.DressUpCategoriesAllShop.RootObject categoriesAll;
		/// <summary>
		/// Worn item ids, split by whether the item's category is a body category. List order is
		/// layer order: bodies are drawn first and clothes on top, each in list order.
		/// </summary>
		private List<int> currentBodies = new List<int>();
		private List<int> currentClothes = new List<int>();

		/// <summary>
		/// -1 means the outfit (special) view is selected or nothing has been selected yet;
		/// LoadCurrentDressing opens the outfit view when it still sees -1.
		/// </summary>
		private int current_category_id;
		/// <summary>
		/// Index into the bodies or clothes category list (0 for the outfit view); together with
		/// current_category_type it locates the highlighted button and drives the next/previous
		/// arrows.
		/// </summary>
		private int current_category_index = 0;
		private int current_category_type = 0;

		private const int CAT_TYPE_BODY = 0;
		private const int CAT_TYPE_CLOTH = 1;
		private const int CAT_TYPE_SPECIAL = 2;

		/// <summary>
		/// False until the current outfit has been loaded; clicks on categories, items and arrows,
		/// and the save on close, are ignored until then.
		/// </summary>
		private bool isDataLoaded = false;

		/// <summary>
		/// Maps a category key to its id across both body and cloth categories; built when the
		/// category list arrives.
		/// </summary>
		private Dictionary<string, int> mapCatKeyToId;

		/// <summary>
		/// Counts completed loads: the item list, the owned-item list and the category icons each
		/// add one. CheckDownloadComplete acts only when the count is exactly 3.
		/// </summary>
		private int downloadCnt = 0;
		/// <summary>
		/// Retry state for category icon downloads; it is handed to and replaced by
		/// GameManager.Response_ErrorRetry on each failure.
		/// </summary>
		private int catIconRetries = 1;
		private int currentCategoryId;

		/// <summary>
		/// True when opened from gameplay. On save it tells GamePlayScreen to reload the dressing;
		/// when false, closing re-enables ChapterScreen instead.
		/// </summary>
		private bool fromGamePlay = false;

		/// <summary>
		/// Set while a child screen opened from here (the bank) is showing, so Escape in Update
		/// does not close this screen underneath it.
		/// </summary>
		public static bool isOpenChildObject = false;

		/// <summary>
		/// Item waiting on a rewarded video; the first video callback to fire buys it and clears
		/// this field.
		/// </summary>
		Assets.Scripts.poco.DressUpItemsAllShop.Item dressupItem = null;

		#region Common ui methods
		//=========================================================================
		void Awake()
		{
			instance = this;
			rectTransform = GetComponent<RectTransform>();
			EnableDisableObject(false);
        }

        /// <summary>
        /// Hides and parks the screen off-screen without touching the loaded data.
        /// </summary>
        void OnLoadGameData()
        {
            EnableDisableObject(false);
            rectTransform.anchoredPosition = hiddenPosition;
        }

        /// <summary>
        /// Shows or hides the screen. Hiding first moves it to the off-screen position. Showing
        /// resets per-session state: child flag, category sentinel, loaded flag and the owned and
        /// worn lists.
        /// </summary>
        public void EnableDisableObject(bool value)
        {
            if (value == false)
            {
                rectTransform.anchoredPosition = hiddenPosition;
            }

            gameObject.SetActive(value);
			if (value == true) {
				isOpenChildObject = false;

				if (!wasInit) {
					wasInit = true;
					// The zoom-in target is the avatar's layout position; the zoom-out target
					// keeps its x and moves it to y 700.
					zoomInPos = avatarBody.rectTransform.anchoredPosition;
					zoomOutPos = new Vector2(avatarBody.rectTransform.anchoredPosition.x, 700.0f);
				}

				current_category_id = -1;
				isDataLoaded = false;

				itemsOwned.Clear();
				currentBodies.Clear();
				currentClothes.Clear();

			}
        }

		/// <summary>
		/// Opens the screen with an alpha-0 fade and a slide up from hiddenPosition. The three
		/// loads start only when the 0.3 s fade finishes, so callbacks never arrive while the
		/// screen is still animating in.
		/// </summary>
		public void OpenDressUpScreen(bool fromGamePlay)
		{

			// Alpha is set to 0 before activation so the screen does not show at full opacity for
			// a frame before the fade starts.
			canvasGroup.alpha = 0.0f;
			EnableDisableObject(true); 

			this.fromGamePlay = fromGamePlay;

			// Destroys buttons and avatar layers left from a previous opening, and resets the
			// counter so this opening again needs three completions.
			ResetData();
			downloadCnt = 0;

			rectTransform.DOAnchorPosY(0, 0.3f).SetEase(Ease.InQuad);
			canvasGroup.DOFade(1.0f, .3f).OnComplete(() => {
				LoadItemsList();
				LoadCategoriesList();
				LoadAlreadyBoughtItems();
			});

		}


		#endregion

		/// <summary>
		/// Fetches the owned item ids into itemsOwned and counts as one of the three loads.
		/// </summary>
		private void LoadAlreadyBoughtItems()
		{
			LoadingPanel.instance.EnableDisableObject(true, false);
			var requestHelper = new CSRequestHelper
			{
				Uri = RestApi.getAPI_DressUp_ItemsAlreadyBuy(),
				Method = "GET",
				Headers = GameManager.Instance.getGameData().buildAuthDict()
			};
			// On logout or a server error the callback returns before incrementing downloadCnt, so
			// the screen never reaches the complete state for this opening.
			ClientServerManager.SendServerCall<string>(requestHelper, response => {
				var json_data = JsonUtility.FromJson<Assets.Scripts.poco.DressUpItemsAlreadyBought.RootObject>(response);
				LoadingPanel.instance.EnableDisableObject(false, false);
				if (GameManager.Instance.Response_IsLoggedOut(json_data)) {
					return;
				}
				if (GameManager.Instance.Response_HasErrors(json_data)) {
					GameManager.Instance.Response_ShowErrors("getAPI_DressUp_ItemsAlreadyBuy", json_data, true);
					return;
				}

				for (int i = 0; i < json_data.payload.dressing.Count; i++) {
					itemsOwned.Add(json_data.payload.dressing[i].id);
				}

				downloadCnt++;
				CheckDownloadComplete();

			});
		}

		/// <summary>
		/// Keeps at most one worn item per category across both lists. Each body item removes later
		/// bodies and any clothes sharing its category; then each remaining cloth removes later
		/// clothes and any bodies sharing its category. Example: bodies [5, 9] and clothes [12],
		/// all in category 2: item 5 removes 9 and 12, giving bodies [5] and clothes []. An earlier
		/// entry always wins.
		/// </summary>
		private void CleanDuplicates()
		{
			for (int i = 0; i < currentBodies.Count(); i++) {
				Assets.Scripts.poco.DressUpItemsAllShop.Item item = FindItemForId(currentBodies[i]);
				// j advances only when nothing is removed, because RemoveAt shifts the next entry
				// into slot j.
				for (int j = i + 1; j < currentBodies.Count();) {
					Assets.Scripts.poco.DressUpItemsAllShop.Item otherItem = FindItemForId(currentBodies[j]);
					if (item.item_category_id == otherItem.item_category_id) {
						currentBodies.RemoveAt(j);
					} else {
						j++;
					}
				}

				for (int j = 0; j < currentClothes.Count();) {
					Assets.Scripts.poco.DressUpItemsAllShop.Item otherItem = FindItemForId(currentClothes[j]);
					if (item.item_category_id == otherItem.item_category_id) {
						currentClothes.RemoveAt(j);
					} else {
						j++;
					}
				}
			}

			for (int i = 0; i < currentClothes.Count(); i++) {
				Assets.Scripts.poco.DressUpItemsAllShop.Item item = FindItemForId(currentClothes[i]);
				for (int j = i + 1; j < currentClothes.Count();) {
					Assets.Scripts.poco.DressUpItemsAllShop.Item otherItem = FindItemForId(currentClothes[j]);
					if (item.item_category_id == otherItem.item_category_id) {
						currentClothes.RemoveAt(j);
					} else {
						j++;
					}
				}

				for (int j = 0; j < currentBodies.Count();) {
					Assets.Scripts.poco.DressUpItemsAllShop.Item otherItem = FindItemForId(currentBodies[j]);
					if (item.item_category_id == otherItem.item_category_id) {
						currentBodies.RemoveAt(j);
					} else {
						j++;
					}
				}

			}


		}

		/// <summary>
		/// Wears an item by category key. If an item with the same key is already worn in the
		/// matching list, it is replaced in that slot, which keeps its layer position; otherwise
		/// the item is appended on top. Only the list chosen by isBody is searched.
		/// </summary>
		private void AddOrReplaceCurrentBodyOrCloth(int id, bool isBody)
		{
			Assets.Scripts.poco.DressUpItemsAllShop.Item item = FindItemForId(id);

			string catKey = FindCategoryKeyForId(item.item_category_id);

			if (isBody == true) {
				for (int i = 0; i < currentBodies.Count(); i ++) {

					Assets.Scripts.poco.DressUpItemsAllShop.Item wornItem = FindItemForId(currentBodies[i]);

					string wornCatKey = FindCategoryKeyForId(wornItem.item_category_id);
					if (wornCatKey.Equals(catKey)) {
						currentBodies[i] = id;
						return;
					}
				}
				currentBodies.Add(id);
			} else {
				for (int i = 0; i < currentClothes.Count(); i++) {

					Assets.Scripts.poco.DressUpItemsAllShop.Item wornItem = FindItemForId(currentClothes[i]);
					string wornCatKey = FindCategoryKeyForId(wornItem.item_category_id);
					if (wornCatKey.Equals(catKey)) {
						currentClothes[i] = id;
						return;
					}
				}
				currentClothes.Add(id);
			}
		}

		/// <summary>
		/// A non-zero remove_id takes that id out of both lists and ignores id; otherwise id is
		/// added or replaces an item. Either way, the avatar layers are rebuilt and the visible
		/// buttons' worn and owned state is refreshed.
		/// </summary>
		private void AddOrRemoveItemToAvatar(int id, bool isBody, int remove_id = 0)
		{
			if (remove_id == 0) {
				AddOrReplaceCurrentBodyOrCloth(id, isBody);
			} else {
				currentBodies.Remove(remove_id);
				currentClothes.Remove(remove_id);
			}

			UpdateAvatarBodiesAndClothes();
			RefreshItemsView_Prices();
		}

		/// <summary>
		/// Sends both worn lists to the server with PUT and replaces them with the lists the server
		/// returns, deduplicated again. It does nothing if the outfit never finished loading, so an
		/// early close cannot overwrite the saved outfit with empty lists.
		/// </summary>
		private void SaveCurrentDressupAndExit()
		{
			if (!isDataLoaded) {
				return;
			}
			LoadingPanel.instance.EnableDisableObject(true, false);

			var data = new Assets.Scripts.poco.DressUpAddItemAvatar.QueryParams
			{
				bodies = new List<int>(currentBodies),
				dressup = new List<int>(currentClothes)
			};

			var requestHelper = new CSRequestHelper
			{
				Uri = RestApi.getAPI_DressUp_SaveDressup(),
				Method = "PUT",
				Headers = GameManager.Instance.getGameData().buildAuthDict(),
				Body = data
			};
			ClientServerManager.SendServerCall<string>(requestHelper, response => {
				var json_data = JsonUtility.FromJson<Assets.Scripts.poco.DressUpAddItemAvatar.RootObject>(response);
				LoadingPanel.instance.EnableDisableObject(false, false);
				if (GameManager.Instance.Response_IsLoggedOut(json_data)) {
					return;
				}
				if (GameManager.Instance.Response_HasErrors(json_data)) {
					GameManager.Instance.Response_ShowErrors("getAPI_DressUp_AddItemAvatar", json_data, true);
					return;
				}

				currentBodies.Clear();
				currentClothes.Clear();

				for (int i = 0; i < json_data.payload.bodies.Count; i++) {
					currentBodies.Add(json_data.payload.bodies[i]);
				}

				for (int i = 0; i < json_data.payload.dressup.Count; i++) {
					currentClothes.Add(json_data.payload.dressup[i]);
				}

				CleanDuplicates();

				LoadingPanel.instance.EnableDisableObject(false, false);

				// When opened from gameplay, GamePlayScreen reloads the saved dressing, and its
				// UpdateOpenChildObject runs 0.15 s later by name through Invoke.
				if (fromGamePlay) {
					GamePlayScreen.Instance.Invoke("UpdateOpenChildObject", 0.15f);

					GamePlayScreen.Instance.LoadCurrentDressing();
				}
			});
		}

		/// <summary>
		/// Buys one item through a POST to the buying endpoint, passing whether a rewarded video
		/// was watched. On success it updates energy and ad session data, records the item as owned
		/// and wears it on the avatar.
		/// </summary>
		private void BuyItem(int item_id, bool isBody, bool isVideoWatched = false)
		{
			LoadingPanel.instance.EnableDisableObject(true, false);

			var requestHelper = new CSRequestHelper
			{
				Uri = RestApi.getAPI_DressUp_BuyingItems(item_id, isVideoWatched),
				Method = "POST",
				Headers = GameManager.Instance.getGameData().buildAuthDict(),
			};
			ClientServerManager.SendServerCall<string>(requestHelper, response => {
				var json_data = JsonUtility.FromJson<Assets.Scripts.poco.DressUpBuyingItems.RootObject>(response);
				LoadingPanel.instance.EnableDisableObject(false, false);
				if (GameManager.Instance.Response_IsLoggedOut(json_data)) {
					return;
				}
				if (GameManager.Instance.Response_HasErrors(json_data)) {
					GameManager.Instance.Response_ShowErrors("getAPI_DressUp_BuyingItems", json_data, true);
					return;
				}

				GameManager.Instance.getGameData().UpdateEnergyInfo(json_data.session.avatar.energy_daily, json_data.session.avatar.energy_premium);
                GameManager.Instance.UpdateSessionAdsData(json_data.session.ads);

                // The item is added to itemsOwned before it is worn, so the button refresh inside
                // AddOrRemoveItemToAvatar already shows it as owned.
                itemsOwned.Add(item_id);
				AddOrRemoveItemToAvatar(item_id, isBody);
			});
		}

		/// <summary>
		/// Fetches the saved outfit and the avatar scale, deduplicates it, draws the avatar and
		/// marks data as loaded. It runs only from CheckDownloadComplete, so the item and category
		/// lookups it uses are already filled.
		/// </summary>
		private void LoadCurrentDressing()
		{
			LoadingPanel.instance.EnableDisableObject(true, false);
			var requestHelper = new CSRequestHelper
			{
				Uri = RestApi.getAPI_DressUp_GetItemAvatar(),
				Method = "GET",
				Headers = GameManager.Instance.getGameData().buildAuthDict()
			};
			ClientServerManager.SendServerCall<string>(requestHelper, response => {
				var Json_Data = JsonUtility.FromJson<Assets.Scripts.poco.DressUpCurrentAvatar.RootObject>(response);
				LoadingPanel.instance.EnableDisableObject(false, false);
				if (GameManager.Instance.Response_IsLoggedOut(Json_Data)) {
					return;
				}
				if (GameManager.Instance.Response_HasErrors(Json_Data)) {
					GameManager.Instance.Response_ShowErrors("getAPI_DressUp_GetItemAvatar", Json_Data, true);
					return;
				}

				currentBodies.Clear();
				currentClothes.Clear();

				for (int i = 0; i < Json_Data.payload.bodies.Count; i++ ) {
					 currentBodies.Add(Json_Data.payload.bodies[i].id);
				}

				for (int i = 0; i < Json_Data.payload.dressup.Count; i++) {
					currentClothes.Add(Json_Data.payload.dressup[i].id);
				}

				CleanDuplicates();

				scaleRatio = Json_Data.payload.ratio;
				UpdateAvatarBodiesAndClothes();

				isDataLoaded = true;

				// On the first load after opening, the sentinel is still -1, so the outfit view is
				// selected automatically. Its category button already exists because
				// RefreshCategoriesView ran synchronously right after this request was sent.
				if (current_category_id == -1) {
					OnSpecialCategoryClick();
				}
			});
		}

		/// <summary>
		/// Rebuilds the avatar from scratch: it destroys the old layers, then spawns one
		/// BodyElement per worn body followed by one per worn cloth under avatarBody. Nothing is
		/// spawned when the shop item list is empty.
		/// </summary>
		private void UpdateAvatarBodiesAndClothes()
		{
			for (int i = 0; i < spawnAvatarObjects.Count; i ++) {
				Spawner.Destroy(spawnAvatarObjects[i]);
			}
			spawnAvatarObjects.Clear();

			avatarBodyElements = new Image[currentBodies.Count()];
			avatarClothElements = new Image[currentClothes.Count()];

			if (itemsAllShop.payload.items.Count > 0) {

				for (int i = 0; i < currentBodies.Count(); i++) {

					var element = Spawner.Spawn("BodyElement");
					element.transform.SetParent(avatarBody.transform);
					// Layer scale is 1.7 times the server ratio; for example, ratio 0.5 gives 0.85
					// on both axes.
					element.transform.localScale = new Vector2(1.7f * scaleRatio, 1.7f * scaleRatio);
					element.transform.localPosition = Vector3.zero;

					var rect = element.transform.GetComponent<RectTransform>();
					rect.offsetMax = new Vector2(rect.offsetMax.x, 0.0f);

					// Sibling order sets draw order in Unity UI: bodies take indices 0 to n-1 and
					// clothes follow from n, so clothes render above bodies.
					element.transform.SetSiblingIndex(i);
					avatarBodyElements[i] = element.GetComponent<Image>();
					avatarBodyElements[i].GetComponent<AspectRatioFitter>().aspectRatio = 1.0f;
					// Each layer stays hidden until LoadItemSprite has its sprite, so no blank
					// image shows while it downloads.
					avatarBodyElements[i].enabled = false;
					LoadItemSprite(avatarBodyElements[i], FindItemForId(currentBodies[i]));

					spawnAvatarObjects.Add(element);
				}

				for (int i = 0; i < currentClothes.Count; i++) {

					var element = Spawner.Spawn("BodyElement");
					element.transform.SetParent(avatarBody.transform);
					element.transform.localScale = new Vector2(1.7f * scaleRatio, 1.7f * scaleRatio);
					element.transform.localPosition = Vector3.zero;

					var rect = element.transform.GetComponent<RectTransform>();
					rect.offsetMax = new Vector2(rect.offsetMax.x, 0.0f);

					element.transform.SetSiblingIndex(i + currentBodies.Count());
					avatarClothElements[i] = element.GetComponent<Image>();
					avatarClothElements[i].GetComponent<AspectRatioFitter>().aspectRatio = 1.0f;
					avatarClothElements[i].enabled = false;
					LoadItemSprite(avatarClothElements[i], FindItemForId(currentClothes[i]));

					spawnAvatarObjects.Add(element);
					
				}
			}
		}


		/// <summary>
		/// Fetches all categories, stores them, starts their icon downloads and builds the
		/// key-to-id map. It does not count toward downloadCnt itself; the icon callback does.
		/// </summary>
		private void LoadCategoriesList()
		{
			LoadingPanel.instance.EnableDisableObject(true, false);
			var requestHelper = new CSRequestHelper
			{
				Uri = RestApi.getAPI_DressUp_CategoriesAllShop(),
				Method = "GET",
				Headers = GameManager.Instance.getGameData().buildAuthDict()
			};
			ClientServerManager.SendServerCall<string>(requestHelper, response => {
				var Json_Data = JsonUtility.FromJson<Assets.Scripts.poco.DressUpCategoriesAllShop.RootObject>(response);
				if (GameManager.Instance.Response_IsLoggedOut(Json_Data)) {
					return;
				}
				if (GameManager.Instance.Response_HasErrors(Json_Data)) {
					GameManager.Instance.Response_ShowErrors("getAPI_DressUp_CategoriesAllShop", Json_Data, true);
					return;
				}

				categoriesAll = Json_Data;
				LoadCategoriesImages();

				// Keys must be unique across body and cloth categories, since Dictionary.Add
				// throws on a repeated key.
				mapCatKeyToId = new Dictionary<string, int>();

				for (int i = 0; i < categoriesAll.payload.bodies.Count; i ++) {
					mapCatKeyToId.Add(categoriesAll.payload.bodies[i].key, categoriesAll.payload.bodies[i].id);
				}
				for (int i = 0; i < categoriesAll.payload.clothes.Count; i++) {
					mapCatKeyToId.Add(categoriesAll.payload.clothes[i].key, categoriesAll.payload.clothes[i].id);
				}

			});
		}


		/// <summary>
		/// Fetches the full shop item list, which every lookup by id searches, and counts as one of
		/// the three loads.
		/// </summary>
		private void LoadItemsList()
		{
			LoadingPanel.instance.EnableDisableObject(true, false);

			var requestHelper = new CSRequestHelper
			{
				Uri = RestApi.getAPI_DressUp_ItemsAllShop(),
				Method = "GET",
				Headers = GameManager.Instance.getGameData().buildAuthDict()
			};
			ClientServerManager.SendServerCall<string>(requestHelper, response =>
			{
				var Json_Data = JsonUtility.FromJson<Assets.Scripts.poco.DressUpItemsAllShop.RootObject>(response);
				if (GameManager.Instance.Response_IsLoggedOut(Json_Data))
				{
					return;
				}
				if (GameManager.Instance.Response_HasErrors(Json_Data))
				{
					GameManager.Instance.Response_ShowErrors("getAPI_DressUp_ItemsAllShop", Json_Data, true);
					return;
				}

				itemsAllShop = Json_Data;

				downloadCnt++;
				CheckDownloadComplete();
			});
		}

		/// <summary>
		/// Queues one icon download per distinct icon URL across all categories. Each one has a
		/// fixed, non-expiring local file name built from the category name. OnCatImagesLoaded
		/// receives the result for the whole batch.
		/// </summary>
		private void LoadCategoriesImages()
		{
			LoadingPanel.instance.EnableDisableObject(true, false);

            Dictionary<string, Asset> assets = new Dictionary<string, Asset>();
			foreach (var body in categoriesAll.payload.bodies) {

				// Two categories sharing an icon URL produce one download; the first category's
				// name sets the file name.
				if (!assets.ContainsKey(body.icon))
					assets.Add(body.icon, new Asset
                    {
                        srcUrl = body.icon,
                        isExpirable = false,
                        forceLocalFileName = "icon_body_dressup_" + body.name
                    });
			}

			foreach (var cloth in categoriesAll.payload.clothes) {

				if (!assets.ContainsKey(cloth.icon))
					assets.Add(cloth.icon, new Asset
                    {
                        srcUrl = cloth.icon,
                        isExpirable = false,
                        forceLocalFileName = "icon_cloth_dressup_" + cloth.name
                    });
			}


			AssetCache.instance.EnqueueResAndWait(assets, OnCatImagesLoaded, null);
		}

		/// <summary>
		/// On failure, the retry helper is given the current retry state and a closure that
		/// restarts the whole icon batch, and nothing is counted. Only a successful batch adds to
		/// downloadCnt.
		/// </summary>
		private void OnCatImagesLoaded(bool success)
		{
			if (!success) {
				catIconRetries = GameManager.Instance.Response_ErrorRetry(catIconRetries, () => LoadCategoriesImages());
				return;
			}

			downloadCnt++;
			CheckDownloadComplete();

		}

		/// <summary>
		/// Runs after each load. When the third one finishes, it removes categories that no shop
		/// item belongs to, then fetches the current outfit and spawns the category buttons, in
		/// that order.
		/// </summary>
		private void CheckDownloadComplete()
		{
			if (downloadCnt == 3) {
				//remove body categories without items to show

				int i = 0;
				// i advances only for kept categories, because RemoveAt shifts the next one into
				// slot i. Pruning before the buttons are built keeps button indices aligned with
				// the category lists.
				for (i = 0; i < categoriesAll.payload.bodies.Count;) {

					bool hasItems = false;
					for (int j = 0; j < itemsAllShop.payload.items.Count; j++) {
						if (itemsAllShop.payload.items[j].item_category_id == categoriesAll.payload.bodies[i].id) {
							hasItems = true;
						}
					}

					if (hasItems) {
						i++;
					} else {
						categoriesAll.payload.bodies.RemoveAt(i);
					}
				}

				for (i = 0; i < categoriesAll.payload.clothes.Count;) {

					bool hasItems = false;
					for (int j = 0; j < itemsAllShop.payload.items.Count; j++) {
						if (itemsAllShop.payload.items[j].item_category_id == categoriesAll.payload.clothes[i].id) {
							hasItems = true;
						}
					}

					if (hasItems) {
						i++;
					} else {
						categoriesAll.payload.clothes.RemoveAt(i);
					}
				}

				LoadCurrentDressing();
				RefreshCategoriesView();

				// The loading panel is also shown by the item and category loads, which never hide
				// it; this is where it is hidden for them.
				LoadingPanel.instance.EnableDisableObject(false, false);
			}
		}

		/// <summary>
		/// Looks a key up in mapCatKeyToId; an unknown key yields 0, the default TryGetValue leaves
		/// in the out value.
		/// </summary>
		private int GetCategoryIdByName(string catName)
		{
			int Id = 0;
			mapCatKeyToId.TryGetValue(catName, out Id);
			return Id;
		}

		/// <summary>
		/// Downloads an item's image and, on success, enables the target Image with the cached
		/// sprite. The URL is the cache key, and the local file name is "image_" plus the URL's
		/// file name. A null item hides the image; a failed download leaves it hidden.
		/// </summary>
		private void LoadItemSprite(Image img, Assets.Scripts.poco.DressUpItemsAllShop.Item item)
		{
			if (item != null) {
				AssetCache.instance.EnqueueOneResAndWait(item.media.image, item.media.image, (success) =>
				{
					if (success) {
						img.enabled = true;
						img.sprite = AssetCache.instance.LoadSprite(item.media.image);
					}
				}, false, "image_" + Path.GetFileName(item.media.image));
			}
            else
            {
                img.enabled = false;
            }
		}


		/// <summary>
		/// Linear search of the shop item list by id; returns null when no item matches.
		/// </summary>
		private Assets.Scripts.poco.DressUpItemsAllShop.Item FindItemForId(int id)
		{
			for (int i = 0; i < itemsAllShop.payload.items.Count; i ++) {
				if (itemsAllShop.payload.items[i].id == id) {
					return itemsAllShop.payload.items[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the key of the category with this id, searching body categories before cloth
		/// categories; null if neither has it.
		/// </summary>
		private string FindCategoryKeyForId(int id)
		{
			for (int i = 0; i < categoriesAll.payload.bodies.Count; i ++) {
				if (categoriesAll.payload.bodies[i].id == id) {
					return categoriesAll.payload.bodies[i].key;
				}
			}

			for (int i = 0; i < categoriesAll.payload.clothes.Count; i++) {
				if (categoriesAll.payload.clothes[i].id == id) {
					return categoriesAll.payload.clothes[i].key;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the first shop item whose category has the given key, checking body categories
		/// first; null if no category matches or the matching category has no items.
		/// </summary>
		private Assets.Scripts.poco.DressUpItemsAllShop.Item FindAnyItemImageOf(string key)
		{
			for (int i = 0; i < categoriesAll.payload.bodies.Count; i ++) {
				if (categoriesAll.payload.bodies[i].key.Equals(key)) {

					for (int j = 0; j < itemsAllShop.payload.items.Count; j ++) {
						Assets.Scripts.poco.DressUpItemsAllShop.Item item = itemsAllShop.payload.items[j];
						if (item.item_category_id == categoriesAll.payload.bodies[i].id) {
							return item;
						}
					}

				}
			}

			for (int i = 0; i < categoriesAll.payload.clothes.Count; i++) {
				if (categoriesAll.payload.clothes[i].key.Equals(key)) {

					for (int j = 0; j < itemsAllShop.payload.items.Count; j++) {
						Assets.Scripts.poco.DressUpItemsAllShop.Item item = itemsAllShop.payload.items[j];
						if (item.item_category_id == categoriesAll.payload.clothes[i].id) {
							return item;
						}
					}

				}
			}

			return null;
		}

		/// <summary>
		/// Spawns the category bar: the outfit button with a bundled sprite, then one button per
		/// body category and one per cloth category, using icons already in the asset cache.
		/// Appending in this order gives the index layout MarkCategoryAsCurrent expects.
		/// </summary>
		private void RefreshCategoriesView()
		{
			var spawnBtnSpecial = Spawner.Spawn("ButtonItemCategory");
			var btnSpecial = spawnBtnSpecial.GetComponent<Button>();
			btnSpecial.onClick.RemoveAllListeners();
			btnSpecial.onClick.AddListener(() => OnSpecialCategoryClick());
			spawnBtnSpecial.GetComponent<Image>().sprite = Resources.Load<Sprite>("DressUp/outfit_v2");
			spawnBtnSpecial.transform.SetSiblingIndex(0);
			spawnBtnSpecial.transform.SetParent(panelItemTypeScrollRect.transform);
			spawnBtnSpecial.transform.localScale = new Vector2(1.0f, 1.0f);
			spawnBtnSpecial.transform.localPosition = Vector3.zero;
			spawnCategoriesObjects.Add(spawnBtnSpecial);

			//alwayscreate spawn object, even for empty objects, so we can mark current selection
			int i = 0;
			for (i = 0; i < categoriesAll.payload.bodies.Count; i ++) {
				var btnSpawn = Spawner.Spawn("ButtonItemCategory");
				var btn = btnSpawn.GetComponent<Button>();
				// Each listener captures its own copy of the index. A C# for-loop variable is
				// shared across iterations, so capturing i directly would make every button report
				// the final value.
				int bodyIndex = i;
				btn.onClick.RemoveAllListeners();
				btn.onClick.AddListener(() => OnCategoryBodyClick(bodyIndex));

				btnSpawn.GetComponent<Image>().sprite = AssetCache.instance.LoadSprite(categoriesAll.payload.bodies[i].icon);

				btnSpawn.transform.SetSiblingIndex(i + 1);
				btnSpawn.transform.SetParent(panelItemTypeScrollRect.transform);
				btnSpawn.transform.localScale = new Vector2(1.0f, 1.0f);
				btnSpawn.transform.localPosition = Vector3.zero;

				spawnCategoriesObjects.Add(btnSpawn);
			}

			for (int j = 0; j < categoriesAll.payload.clothes.Count; j++) {
				var btnSpawn = Spawner.Spawn("ButtonItemCategory");
				var btn = btnSpawn.GetComponent<Button>();
				int clothIndex = j;
				btn.onClick.RemoveAllListeners();
				btn.onClick.AddListener(() => OnCategoryClothClick(clothIndex));

				btnSpawn.GetComponent<Image>().sprite = AssetCache.instance.LoadSprite(categoriesAll.payload.clothes[j].icon);

				btnSpawn.transform.SetSiblingIndex(i + j + 1);
				btnSpawn.transform.SetParent(panelItemTypeScrollRect.transform);
				btnSpawn.transform.localScale = new Vector2(1.0f, 1.0f);
				btnSpawn.transform.localPosition = Vector3.zero;

				spawnCategoriesObjects.Add(btnSpawn);

			}
		}

		/// <summary>
		/// Colours one category button: the highlight colour when current, black otherwise. The
		/// button is found by layout: outfit at 0, body k at k+1, cloth k at bodies.Count+k+1. For
		/// example, with 3 body categories, cloth index 1 is list entry 5.
		/// </summary>
		private void MarkCategoryAsCurrent(int cat_type, int index, bool isCurr)
		{
			if (cat_type == CAT_TYPE_BODY) {
				spawnCategoriesObjects[index + 1].GetComponent<Image>().color = isCurr ? new Color(1.0f, 0.3216f, 0.0f) : Color.black;
			} else if (cat_type == CAT_TYPE_CLOTH) {
				spawnCategoriesObjects[categoriesAll.payload.bodies.Count() + index + 1].GetComponent<Image>().color = isCurr ? new Color(1.0f, 0.3216f, 0.0f) : Color.black;
			} else {
				spawnCategoriesObjects[0].GetComponent<Image>().color = isCurr ? new Color(1.0f, 0.3216f, 0.0f) : Color.black;
			}
		}

		/// <summary>
		/// Selects body category index. The previously selected button is unmarked using the old
		/// type and index, so this must happen before those fields are overwritten. Then the header
		/// is set, the item panel is shown, it is filled with that category's items, and the avatar
		/// zooms out.
		/// </summary>
		private void OnCategoryBodyClick(int index)
		{
			if (!isDataLoaded) {
				return;
			}

			MarkCategoryAsCurrent(current_category_type, current_category_index, false);
			MarkCategoryAsCurrent(CAT_TYPE_BODY, index, true);

			arrowLeft.enabled = true;
			arrowRight.enabled = true;


			AudioManager.Instance.PlayButtonClickedSound();

			current_category_index = index;
			current_category_id = categoriesAll.payload.bodies[index].id;
			current_category_type = CAT_TYPE_BODY;

			headerText.text = LocalizationManager.SharedInstance.GetValueForKey(categoriesAll.payload.bodies[index].name, false);

			clothItemsCanvasGroup.gameObject.SetActive(true);
			clothItemsCanvasGroup.alpha = 1.0f;

			RefreshItemsView(current_category_id);
			ZoomOut();
		}

		private void OnCategoryClothClick(int index)
		{
			if (!isDataLoaded) {
				return;
			}

			MarkCategoryAsCurrent(current_category_type, current_category_index, false);
			MarkCategoryAsCurrent(CAT_TYPE_CLOTH, index, true);

			// The right arrow is hidden only on the last cloth category, which is the end of the
			// category sequence.
			arrowRight.enabled = index < (categoriesAll.payload.clothes.Count - 1);
			arrowLeft.enabled = true;


			AudioManager.Instance.PlayButtonClickedSound();

			current_category_index = index;
			current_category_id = categoriesAll.payload.clothes[index].id;
			current_category_type = CAT_TYPE_CLOTH;

			headerText.text = LocalizationManager.SharedInstance.GetValueForKey(categoriesAll.payload.clothes[index].name, false);

			clothItemsCanvasGroup.gameObject.SetActive(true);
			clothItemsCanvasGroup.alpha = 1.0f;

			RefreshItemsView(current_category_id);
			ZoomOut();
		}

		/// <summary>
		/// Selects the outfit view. It has no loaded-data guard because LoadCurrentDressing calls
		/// it just after the data has loaded. It shows buttons for what is worn now rather than for
		/// one shop category.
		/// </summary>
		private void OnSpecialCategoryClick()
		{
			arrowRight.enabled = true;
			arrowLeft.enabled = false;

			MarkCategoryAsCurrent(current_category_type, current_category_index, false);
			MarkCategoryAsCurrent(CAT_TYPE_SPECIAL, 0, true);

			current_category_index = 0;

			AudioManager.Instance.PlayButtonClickedSound();

			current_category_id = -1;
			current_category_type = CAT_TYPE_SPECIAL;

			headerText.text = LocalizationManager.SharedInstance.GetValueForKey("OUTFIT", false);

			clothItemsCanvasGroup.gameObject.SetActive(true);
			clothItemsCanvasGroup.alpha = 1.0f;

			BuildOutfitItemsView();
			ZoomOut();
		}

		private void ClearItemObjects()
		{
			for (int i = 0; i < spawnItemsObjects.Count; i++) {
				Spawner.Destroy(spawnItemsObjects[i]);
			}
			spawnItemsObjects.Clear();
		}

		/// <summary>
		/// Toggles a worn item from the outfit view: if worn it is removed, otherwise it is added
		/// back. The view is not rebuilt, so a removed item keeps its button and can be worn again
		/// from it.
		/// </summary>
		private void OnOutfitItemClick(int item_id, int slotIndex)
		{
			if (currentClothes.Contains(item_id) || currentBodies.Contains(item_id)) {
				AddOrRemoveItemToAvatar(0, !IsClothById(item_id), item_id);
			} else {
				AddOrRemoveItemToAvatar(item_id, !IsClothById(item_id), 0);
			}
		}

		/// <summary>
		/// Fills the item panel with one button per worn item: bodies first, then clothes. Items in
		/// the BODIES_BODY and BODIES_EYES categories are left out, so they cannot be removed here.
		/// </summary>
		private void BuildOutfitItemsView()
		{
			currentCategoryId = 0;

			ClearItemObjects();

			for (int i = 0; i < currentBodies.Count; i ++) {
				Assets.Scripts.poco.DressUpItemsAllShop.Item item = FindItemForId(currentBodies[i]);
				
				var key = FindCategoryKeyForId(item.item_category_id);
				if (!key.Equals("BODIES_BODY") && !key.Equals("BODIES_EYES")) {
					var btn = _AddItemToView(item, i).GetComponent<Button>();

					int itemId = item.id;
					int slotIndex = i;
					btn.onClick.RemoveAllListeners();
					btn.onClick.AddListener(() => OnOutfitItemClick(itemId, slotIndex));
				}
			}
			// Clothes are numbered after all worn bodies, including the skipped ones.
			int offset = currentBodies.Count;

			for (int i = 0; i < currentClothes.Count; i++) {
				Assets.Scripts.poco.DressUpItemsAllShop.Item item = FindItemForId(currentClothes[i]);
				var btn = _AddItemToView(item, offset++).GetComponent<Button>();

				int itemId = item.id;
				int slotIndex = i + currentBodies.Count;
				btn.onClick.RemoveAllListeners();
				btn.onClick.AddListener(() => OnOutfitItemClick(itemId, slotIndex));

			}

		}

		/// <summary>
		/// Fills the item panel with every shop item in the given category, in shop-list order.
		/// </summary>
		private void RefreshItemsView(int category_id)
		{
			currentCategoryId = category_id;

			ClearItemObjects();

			int viewIndex = 0;

			for (int i = 0; i < itemsAllShop.payload.items.Count; i++) {
				Assets.Scripts.poco.DressUpItemsAllShop.Item item = itemsAllShop.payload.items[i];
				//filter category

				if (item.item_category_id == category_id) {
					var btn = _AddItemToView(item, viewIndex++).GetComponent<Button>();

					// The listener keeps the item's index in the full shop list, which is what
					// OnItemClick reads, not its position in this view.
					int shopIndex = i;
					btn.onClick.RemoveAllListeners();
					btn.onClick.AddListener(() => OnItemClick(shopIndex));


				}
			}

		}

		/// <summary>
		/// Spawns one item button under the item panel, sets its icon, item, worn and owned state
		/// and price display, and records it so ClearItemObjects and the price refresh can reach
		/// it.
		/// </summary>
		private GameObject _AddItemToView(Assets.Scripts.poco.DressUpItemsAllShop.Item item, int siblingIndex)
		{
			var btnSpawn = Spawner.Spawn("ButtonCloth");
			var buttonCloth = btnSpawn.GetComponent<ButtonCloth>();

			buttonCloth.SetImage(item.media.icon);
			btnSpawn.transform.SetSiblingIndex(siblingIndex++);
			btnSpawn.transform.SetParent(panelClothSelectScrollRect.transform);
			btnSpawn.transform.localScale = new Vector2(1.0f, 1.0f);
			btnSpawn.transform.localPosition = Vector3.zero;

			buttonCloth.Item = item;
			buttonCloth.UpdateData(currentBodies.Contains(item.id) || currentClothes.Contains(item.id), itemsOwned.Contains(item.id));
			buttonCloth.SetPrice(itemsOwned.Contains(item.id), item.price);

			spawnItemsObjects.Add(btnSpawn);

			return btnSpawn;
		}

		/// <summary>
		/// Updates worn, owned and price state on the buttons already showing, without respawning
		/// them. It runs after every outfit change and purchase.
		/// </summary>
		private void RefreshItemsView_Prices()
		{
			for (int i = 0; i < spawnItemsObjects.Count; i++) {
				var buttonCloth = spawnItemsObjects[i].GetComponent<ButtonCloth>();

				var item = buttonCloth.Item;

				buttonCloth.UpdateData(currentBodies.Contains(item.id) || currentClothes.Contains(item.id), itemsOwned.Contains(item.id));
				buttonCloth.SetPrice(itemsOwned.Contains(item.id), item.price);
			}
		}

		private Assets.Scripts.poco.DressUpItemsAllShop.Item GetItemById(int item_id)
		{
			for (int i = 0; i < itemsAllShop.payload.items.Count(); i++) {
				if (itemsAllShop.payload.items[i].id == item_id) {
					return itemsAllShop.payload.items[i];
				}
			}
			return null;
		}

		/// <summary>
		/// An item counts as cloth unless its category is one of the body categories. Callers pass
		/// the negation as isBody, so an item whose category is not listed is treated as cloth.
		/// </summary>
		private bool IsClothById(int item_id)
		{
			var item = GetItemById(item_id);
			for (int i = 0; i < categoriesAll.payload.bodies.Count(); i ++) {
				if (categoriesAll.payload.bodies[i].id == item.item_category_id) {
					return false;
				}
			}

			return true;
		}
		/// <summary>
		/// Handles a shop item click. If the item is worn, nothing happens. If owned, it is worn.
		/// If free, it is bought and then worn. Otherwise the player's daily and premium energy are
		/// added: if the total is below the price the bank opens, else a price popup leads to a
		/// buy, with an offer to watch a video first.
		/// </summary>
		private void OnItemClick(int shopIndex)
		{
			if (!isDataLoaded) {
				return;
			}
			AudioManager.Instance.PlayButtonClickedSound();

			Assets.Scripts.poco.DressUpItemsAllShop.Item item = itemsAllShop.payload.items[shopIndex];

			if (currentBodies.Contains(item.id) || currentClothes.Contains(item.id)) {
				return;
			}


			if (itemsOwned.Contains(item.id)) {
				AddOrRemoveItemToAvatar(item.id, !IsClothById(item.id));
				return;
			}

			if (item.price == 0) {

				BuyItem(item.id, !IsClothById(item.id));

			} else {
				var sprite = AssetCache.instance.LoadSprite(item.media.icon);
				var totalEnergy = GameManager.Instance.getGameData().EnergyDaily + GameManager.Instance.getGameData().EnergyPremium;
				if (totalEnergy < item.price) {
					// Flags a child screen as open so Escape stays with the bank instead of
					// closing this screen.
					isOpenChildObject = true;
					InAppPurchaseScreen.instance.OpenBankScreen(true);

					AnalyticsManager.Instance.TrackContentEvent("bank", string.Empty);
				} else {

                    DressUpPopupScreen.instance.DisplayPopupClickEvent(null, LocalizationManager.SharedInstance.GetValueForKey("PRICE_LABEL", false) + item.price.ToString(), (btnResult) => {

						switch (btnResult) {
							// Result 1 is the confirm button of the price popup; any other result,
							// such as cancel, does nothing.
							case 1:

                                PopupScreen.instance.DisplayPopupClickEvent(LocalizationManager.SharedInstance.GetValueForKey("WATCH_VIDEO", false), LocalizationManager.SharedInstance.GetValueForKey("WATCH_VIDEO_DISCOUNT", false), (videoResult) => {
                                    switch (videoResult) {
									case 0: // video not watched
										BuyItem(item.id, !IsClothById(item.id));
										AnalyticsManager.Instance.TrackContentEvent("buy_dressup_item_" + item.id, "[\"rewardVideo\":false]");

										break;
									case 1: // watch video
										// Both video callbacks are subscribed, and whichever fires
										// first unsubscribes both, so the item is bought once per
										// video.
										MediationManager.Instance.OnRewardedVideoWatchedCompletely += HandleOnVideoWatched;
										MediationManager.Instance.OnRewardedVideoClosed += HandleOnVideoClosed;

										dressupItem = item;

										if (MediationManager.Instance.ShowRewardedVideo(GameManager.Instance.getGameData().GetUserId().ToString(), "buy_dressup_item_" + item.id)) {
											AnalyticsManager.Instance.TrackContentEvent("rewardVideo_start", "At Dressup Screen Buy Item with ID = " + item.id);
										} else {
											// No event follows a video that did not show.
											MediationManager.Instance.OnRewardedVideoWatchedCompletely -= HandleOnVideoWatched;
											MediationManager.Instance.OnRewardedVideoClosed -= HandleOnVideoClosed;
											dressupItem = null;
										}
										// This event is tracked whether or not the video actually
										// showed.
										AnalyticsManager.Instance.TrackContentEvent("buy_dressup_item_" + item.id, "[\"rewardVideo\":true]");
										break;
								}


							}, false, true);
								break;

						}

					}, sprite, null, LocalizationManager.SharedInstance.GetValueForKey("YES", false), LocalizationManager.SharedInstance.GetValueForKey("CANCEL", false));
				}
			}
		}

		/// <summary>
		/// Runs when the rewarded video completes. It unsubscribes both callbacks, then buys the
		/// pending item with the watched flag set. If no item is pending, an error message is
		/// shown.
		/// </summary>
		void HandleOnVideoWatched()
		{
			MediationManager.Instance.OnRewardedVideoWatchedCompletely -= HandleOnVideoWatched;
			MediationManager.Instance.OnRewardedVideoClosed -= HandleOnVideoClosed;

			if (dressupItem != null)
			{
				AnalyticsManager.Instance.TrackContentEvent("rewardVideo_completed", "At Dressup Screen Buy Item with ID = " + dressupItem.id);
                BuyItem(dressupItem.id, !IsClothById(dressupItem.id), true);
				dressupItem = null;

			}
			else
			{
				InfoPanel.instance.ShowErrorMessage("Dress up Item has been set to NULL!!!");
			}
		}

		/// <summary>
		/// Runs when the video is closed before completing. It unsubscribes both callbacks and buys
		/// the pending item without the watched flag, so the purchase still goes ahead at the
		/// normal price.
		/// </summary>
		void HandleOnVideoClosed()
		{
			MediationManager.Instance.OnRewardedVideoWatchedCompletely -= HandleOnVideoWatched;
			MediationManager.Instance.OnRewardedVideoClosed -= HandleOnVideoClosed;

			if (dressupItem != null)
			{
				AnalyticsManager.Instance.TrackContentEvent("rewardVideo_closed", "At Dressup Screen Buy Item with ID = " + dressupItem.id);
				BuyItem(dressupItem.id, !IsClothById(dressupItem.id));
				dressupItem = null;
			}
			else
			{
				InfoPanel.instance.ShowErrorMessage("Dress up Item is NULL!!!");
			}
		}

		/// <summary>
		/// Starts closing: it plays the click sound, reopens ChapterScreen unless opened from
		/// gameplay, slides out over 0.3 s and fades over 0.4 s. Deactivation and the save are
		/// delayed 0.75 s so both tweens finish first.
		/// </summary>
		public void CloseClickEvent()
		{
			AudioManager.Instance.PlayButtonClickedSound();
			if (fromGamePlay) {
			} else {
				ChapterScreen.instance.EnableDisableObject(true);
				ChapterScreen.instance.Invoke("UpdateOpenChildObject", 0.15f);
			}

			rectTransform.DOAnchorPosY(hiddenPosition.y, 0.3f).SetEase(Ease.OutQuad);
			canvasGroup.DOFade(0.0f, .4f);
			Invoke("WaitAndDisable", 0.75f);
		}

		/// <summary>
		/// Called by name through Invoke. It deactivates and parks the screen, then saves the
		/// outfit; the save's reply handling does not need the screen to be visible.
		/// </summary>
		public void WaitAndDisable()
		{
			EnableDisableObject(false);
			rectTransform.anchoredPosition = hiddenPosition;

			SaveCurrentDressupAndExit();
		}

		/// <summary>
		/// Zooms the avatar in and fades out the item panel after 0.3 s, the length of the zoom
		/// tween.
		/// </summary>
		public void OnAvatarClick()
		{
			AudioManager.Instance.PlayButtonClickedSound();

			Invoke("FadeOutItems", 0.3f);
			ZoomIn();
		}

		private void FadeOutItems()
		{
			// The fade starts only when alpha is exactly 1, as the category clicks leave it, so a
			// fade already running is not restarted.
			if (clothItemsCanvasGroup.alpha == 1.0f) {
				clothItemsCanvasGroup.DOFade(0.0f, .2f).OnComplete(() => {
					clothItemsCanvasGroup.gameObject.SetActive(false);
				});
			}
		}

		private void ZoomIn()
		{
			isZoomIn = true;
			// Zoomed in means full scale at the avatar's captured layout y; zoomed out means scale
			// 0.7 with y at 700.
			avatarRectTransform.DOScale(1.0f, 0.3f);
			avatarRectTransform.DOAnchorPosY(zoomInPos.y, 0.3f).SetEase(Ease.OutQuad);
		}

		private void ZoomOut()
		{
			isZoomIn = false;
			avatarRectTransform.DOScale(0.7f, 0.3f).SetEase(Ease.Linear);
			avatarRectTransform.DOAnchorPosY(zoomOutPos.y, 0.3f).SetEase(Ease.Linear);
		}

		/// <summary>
		/// Destroys every spawned item button, category button and avatar layer and empties their
		/// lists; the data lists are left alone.
		/// </summary>
		public void ResetData()
		{
			for (int i = 0; i < spawnItemsObjects.Count; i++) {
				Spawner.Destroy(spawnItemsObjects[i]);
			}
			spawnItemsObjects.Clear();

			for (int i = 0; i < spawnCategoriesObjects.Count; i++) {
				Spawner.Destroy(spawnCategoriesObjects[i]);
			}
			spawnCategoriesObjects.Clear();

			for (int i = 0; i < spawnAvatarObjects.Count; i++) {
				Spawner.Destroy(spawnAvatarObjects[i]);
			}
			spawnAvatarObjects.Clear();
		}

		public void ButtonZoomIn()
		{
			ZoomIn();
		}

		public void ButtonZoomOut()
		{
			ZoomOut();
		}

		/// <summary>
		/// Kills any running tween on the avatar, so a zoom button stops the zoom where it is when
		/// released.
		/// </summary>
		public void ButtonZoomReleased()
		{
			avatarRectTransform.DOKill();
		}


		/// <summary>
		/// Moves through the category sequence: outfit, then body categories in order, then cloth
		/// categories. After the last body it goes to the first cloth only if cloth categories
		/// exist; for example, with 2 bodies and 3 clothes, body index 1 passes 1 &lt; 4 and moves
		/// to cloth 0. It stops at the last cloth.
		/// </summary>
		public void OnButtonNextCategory()
		{
			if (!isDataLoaded) {
				return;
			}
			switch (current_category_type) {
				case CAT_TYPE_SPECIAL:
					OnCategoryBodyClick(0);
					break;
				case CAT_TYPE_BODY:
					if (current_category_index < categoriesAll.payload.bodies.Count - 1) {
						OnCategoryBodyClick(current_category_index + 1);
					} else if (current_category_index < categoriesAll.payload.bodies.Count + categoriesAll.payload.clothes.Count - 1) {
						OnCategoryClothClick(0);
					}
					break;
				case CAT_TYPE_CLOTH:
					if (current_category_index < categoriesAll.payload.clothes.Count - 1) {
						OnCategoryClothClick(current_category_index + 1);
					}
					break;
			}
		}

		/// <summary>
		/// Steps back through the same sequence: the first body goes to the outfit view and the
		/// first cloth goes to the last body. From the outfit view there is nothing earlier, so
		/// nothing happens.
		/// </summary>
		public void OnButtonPrevCategory()
		{
			if (!isDataLoaded) {
				return;
			}
			switch (current_category_type) {
				case CAT_TYPE_BODY:
					if (current_category_index > 0) {
						OnCategoryBodyClick(current_category_index - 1);
					} else {
						OnSpecialCategoryClick();
					}
					break;
				case CAT_TYPE_CLOTH:
					if (current_category_index > 0) {
						OnCategoryClothClick(current_category_index - 1);
					} else {
						OnCategoryBodyClick(categoriesAll.payload.bodies.Count - 1);
					}
					break;
			}
		}

        private void Update()
        {
            // Escape closes the screen only while no child screen flagged through
            // isOpenChildObject is showing.
            if (Input.GetKeyDown(KeyCode.Escape) && isOpenChildObject == false)
            {
                BackEvent();
            }
        }
        void BackEvent()
        {
            CloseClickEvent();
        }
    }

}
