/*
 * LoadOurGameData sets isLoaded before sending, so opening again while the request is out sends
 * nothing. A logged-out or error reply clears it so the next call tries again, and a good reply
 * builds one tile per item. Logout destroys the tiles and clears isLoaded, so the next player
 * loads the list anew.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;

/// <summary>
/// The maker's other games as DisplayOurGame tiles, loaded once per session.
/// </summary>
public class OurGamesScreen : MonoBehaviour
{
	public static OurGamesScreen instance;

	public GameObject ourGamePrefab;
	public Transform ourGamesParent;

	List<GameObject> spawnObjects = new List<GameObject>();
	bool isLoaded;

	void Awake()
	{
		instance = this;
		ActionEvents.OnLogoutPlayer += OnLogoutPlayer;
	}

	void OnLogoutPlayer()
	{
		for (int i = 0; i < spawnObjects.Count; i++)
		{
			Destroy(spawnObjects[i]);
		}
		// Cleared after destroying, so the list holds no destroyed tiles.
		spawnObjects.Clear();
		isLoaded = false;
	}

	public void LoadOurGameData()
	{
		if (isLoaded)
		{
			return;
		}
		isLoaded = true;

		CSRequestHelper currentRequest = new CSRequestHelper
		{
			Uri = RestApi.getAPI_GetOurGames(),
			Method = "GET",
			Headers = GameManager.Instance.getGameData().buildAuthDict()
		};
		ClientServerManager.SendServerCall(currentRequest, (string response) =>
		{
			OurGamesResponse.RootObject apiResponse = JsonUtility.FromJson<OurGamesResponse.RootObject>(response);
			if (GameManager.Instance.Response_IsLoggedOut(apiResponse))
			{
				isLoaded = false;
				return;
			}
			if (GameManager.Instance.Response_HasErrors(apiResponse))
			{
				isLoaded = false;
				GameManager.Instance.Response_ShowErrors("getAPI_GetOurGames", apiResponse, false);
				return;
			}
			foreach (OurGamesResponse.Items item in apiResponse.payload.items)
			{
				GameObject gameObj = Instantiate(ourGamePrefab, ourGamesParent);
				// Forces unit scale whatever scale the prefab has.
				gameObj.transform.localScale = Vector3.one;
				gameObj.GetComponent<DisplayOurGame>().DisplayOurGameData(item);
				spawnObjects.Add(gameObj);
			}
		});
	}
}
