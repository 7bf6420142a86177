/*
 * Loading overlay reached through a static reference set in Awake. Showing or hiding it records
 * the flag read by IsLoading and sets an optional full-screen blocker, and the splash background
 * starts hidden.
 */
using OldMoatGames;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable CS0618, CS0109, CS0008, CS0105, CS0169, CS0414

public class LoadingPanel : MonoBehaviour
{
	[SerializeField]
	private Image imgSplashBackground = default(Image);
	[SerializeField]
	private GameObject uiBlocker = default(GameObject);
	[SerializeField]
	private AnimatedGifPlayer gifPlayer = default(AnimatedGifPlayer);

	private static LoadingPanel m_Instance = default(LoadingPanel);
	public static LoadingPanel instance
	{
		get
		{
			return m_Instance;
		}
	}


	private bool isLoading = false;
	private bool isGifReady = false;

	void Awake()
	{
		m_Instance = this;

		EnableSplashBackground(false);
	}

	public void EnableDisableObject(bool value, bool shouldUIBlock = false)
	{
		isLoading = value;
		// The blocker is set on every call, so a call that omits the second argument turns it off.
		uiBlocker.SetActive(shouldUIBlock);

		gameObject.SetActive(value);
	}

	public void EnableSplashBackground(bool value)
	{
		imgSplashBackground.gameObject.SetActive(value);
	}

	public bool IsLoading()
	{
		return isLoading;
	}
}
