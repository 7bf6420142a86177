/*
 * Language picker that fills a toggle group with one row per available language code and, on
 * confirm, applies the chosen toggle's name as the locale. Rows are built on game-data load and
 * rebuilt on show whenever the list is empty. The toggle that is on at show time is kept so Cancel
 * can restore it. For a logged-in user, confirming first asks the server to delete the avatar
 * cache and finishes only on success; a logged-out user finishes at once. Finishing raises
 * LanguageChanged, switches to chapters, clears the rows and hides the picker; hiding notifies the
 * title and account screens.
 */
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using Proyecto26;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static poco.BaseRootObject;
using poco;

#pragma warning disable CS0618, CS0109, CS0008, CS0105, CS0169, CS0414

public class LanguageScreen : MonoBehaviour
{
    public static LanguageScreen instance;

    public GameObject langObject;
    /// <summary>
    /// Captured each time the picker is shown.
    /// </summary>
    Toggle preselected;
    public Transform langParent;
    public ToggleGroup tglGroup;
    public List<GameObject> langObjects = new List<GameObject>();

    void Awake()
	{
        instance = this;
        ActionEvents.OnLoadGameData += OnLoadGameData;
        ActionEvents.OnLogoutPlayer += OnLogoutPlayer;
        EnableDisableObject(false);
    }

    public void EnableDisableObject(bool value)
    {
        gameObject.SetActive(value);
        if (value)
        {
            // ResetData empties the rows after a change and a logout, so they are built again.
            if (langObjects.Count == 0) OnLoadGameData();
            preselected = tglGroup.ActiveToggles().FirstOrDefault();

        }
        else
        {
            if (TitleScreen.instance != null)
            {
                // Every hide, whether by confirm or cancel, notifies whichever of the title and
                // account screens exists, after a 0.01 s delay.
                TitleScreen.instance.Invoke("OnLanguagePopupClosed", 0.01f);
            }
            if (MyAccountScreen.instance != null)
            {
                MyAccountScreen.instance.Invoke("OnLanguagePopupClosed", 0.01f);
            }
        }
    }

    #region ACTION_EVENTS_METHODS

    void OnLogoutPlayer() {
        ResetData();
    }

    void OnLoadGameData() 
	{
        for (int i = 0; i < LangaugeList.langaugeList.availables.Count; i++)
        {
            // One row per language code, joined to tglGroup by DisplayLanguageData. A repeated
            // call adds rows without clearing the old ones, so callers check or empty langObjects
            // first.
            GameObject langObject = Spawner.Spawn("Lang1");
            langObject.GetComponent<DisplayLanguage>().DisplayLanguageData(LangaugeList.langaugeList.availables[i].code, tglGroup);
            langObject.transform.SetParent(langParent);
            langObject.transform.localScale = new Vector2(1f, 1f);
            langObject.transform.localPosition = Vector3.zero;
            langObjects.Add(langObject);

        }


    }

    #endregion
    #region CLICK_EVENTS 

    public void UpdateLanguageClickEvent()
	{
        AudioManager.Instance.PlayButtonClickedSound();
        SendDeleteCacheRequest();

    }

    void FinishChangingLanguage(bool closeMyAccount)
    {
        
        if (tglGroup.ActiveToggles() != null)
        {
            Toggle _tgl = tglGroup.ActiveToggles().FirstOrDefault();
            if (_tgl != null)
            {
                // The active toggle's object name is passed as the locale code; if no toggle is
                // on, the locale stays as it was but the rest of the finish still runs.
                Utils.SetLocaleCode(_tgl.name);
            }

            ActionEvents.LanguageChanged();
            if (closeMyAccount)
            {
                // closeMyAccount is true only on the logged-in path, where the account screen is
                // closed as well.
                MyAccountScreen.instance.CloseFromLanguageScreen();
            }
            GameManager.Instance.SwitchTo(GameManager.GAMESTATE_CHAPTERS);
            // Rows are destroyed after the change, so the next show rebuilds them.
            ResetData();
            EnableDisableObject(false);
        }
    }

    private void SendDeleteCacheRequest() {
        if (GameManager.Instance.getGameData().IsUserLoggedIn()) {
            CSRequestHelper request = new CSRequestHelper
            {
                Uri = RestApi.getAPI_deleteAvatarsCurrentCache(),
                Method = "DELETE",
                Headers = GameManager.Instance.getGameData().buildAuthDict()
            };
            ClientServerManager.SendServerCall<string>(request, (response) => {
                poco.BaseRootObject json = JsonUtility.FromJson<poco.BaseRootObject>(response);
                // Only a success status finishes the change; otherwise errors are shown and the
                // picker stays open.
                if (json.status == "success") {
                    FinishChangingLanguage(true);
                } else {
                    GameManager.Instance.Response_ShowErrors("getAPI_deleteAvatarsCurrentCache", json);
                }
            }, true);
        } else {
            FinishChangingLanguage(false);
        }
    }
    #endregion
    #region OTHER_METHODS
    public void ResetData()
    {
        for (int i = 0; i < langObjects.Count; i++)
        {
            Spawner.Destroy(langObjects[i]);
        }
        langObjects.Clear();
    }
	#endregion

	public void CancelClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();
        // When no toggle is on, nothing is changed before hiding.
        if (tglGroup.ActiveToggles().Count() > 0)
        {
            Toggle tgl = tglGroup.ActiveToggles().FirstOrDefault();
            if (tgl != null)
            {
                tgl.isOn = false;
            }
            // preselected is taken when the picker opens. If no toggle was on then, none is
            // turned back on.
            if (preselected != null)
            {
                preselected.isOn = true;
            }
        }
        EnableDisableObject(false);
    }
    #region UNITY_METHODS

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CancelClickEvent();
        }
    }

    #endregion
}
