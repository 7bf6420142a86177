/*
 * Signs the player in with either an email and password or a Facebook profile. Either path sends a
 * PUT to a login endpoint with the auth headers from game data, and passes the parsed JSON reply
 * to SetLoggedState. A true result switches the game to the chapter state and deactivates this
 * object. A false result turns the loading panel and splash background back off, and shows a
 * server error if the reply carries one. The screen hides itself in Awake and reloads its artwork
 * each time game data loads.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using ThirdParty.Facebook;
using Assets.Scripts.Helpers;
using Assets.Scripts.Api;
using Proyecto26;
using DG.Tweening;
using Facebook.Unity;

/// <summary>
/// Sign-in screen for email/password and Facebook accounts; a successful login switches the game to
/// the chapter list and hides this screen.
/// </summary>
public class LoginScreen : MonoBehaviour
{
	#region PUBLIC_VARIABLES

	 /// <summary>
	 /// Assigned in Awake and stays null until this object has awoken.
	 /// </summary>
	 public static LoginScreen instance;
	#endregion PUBLIC_VARIABLES

	#region DATA_MEMBERS

	[SerializeField]
	private Button									fbBtn;

	[SerializeField]
	private GameObject								orTxt;

    public Image bg;
    public Image imgLogo;
    public AspectRatioFitter logoRatio;
    public Text txtFacebook;
    public InputField inputEmailAddress;
    public InputField inputPassword;
    

    #endregion // DATA_MEMBERS

    #region UNITY_CALLBACKS

    private void Awake()
	{
        instance = this;
		// The handler is added in Awake and removed in OnDestroy, so it stays subscribed while the
		// screen is hidden.
		ActionEvents.OnLoadGameData += OnLoadGameData;
		// The screen starts inactive and is shown later through EnableDisableObject.
		EnableDisableObject(false);
	}

    private void OnDestroy()
    {
        ActionEvents.OnLoadGameData -= OnLoadGameData;
    }

    /// <summary>
    /// Reloads the background and logo from Resources and resets the Facebook button label.
    /// </summary>
    void OnLoadGameData()
    {
        bg.sprite = Resources.Load<Sprite>("Default/homepage-background");
		txtFacebook.text = "Login with Facebook";
        imgLogo.sprite = Resources.Load<Sprite>("Default/logo");
        // A missing logo sprite skips the ratio update instead of reading a null texture. For
        // example, a 600×300 texture gives an aspect ratio of 2.0.
        if (imgLogo.sprite != null)
        {
            logoRatio.aspectRatio = (float)imgLogo.sprite.texture.width / (float)imgLogo.sprite.texture.height;
        }
    }

    public void EnableDisableObject(bool value)
	{
		gameObject.SetActive (value);
	}

    /// <summary>
    /// Checks run in order: an empty email or password shows one error, and a password under 4
    /// characters shows another. For example, "abc" is rejected and "abcd" is sent.
    /// </summary>
    public void SignInWithWelsanoAccountClickEvent()
    {
		
		AudioManager.Instance.PlayButtonClickedSound();
        string strEmail = inputEmailAddress.text;
        string strPassword = inputPassword.text;

        if (string.IsNullOrEmpty(strEmail) ||
            string.IsNullOrEmpty(strPassword))
        {
            PopupScreen.instance.DisplayPopupClickEvent(
               LocalizationManager.SharedInstance.GetValueForKey("ERROR", false), LocalizationManager.SharedInstance.GetValueForKey("EMAIL_OR_PASSWORD_CANT_BE_EMPTY", false),
               this, true, true);

            return;
        }       
        if (strPassword.Length < 4)
        {
            PopupScreen.instance.DisplayPopupClickEvent(
               LocalizationManager.SharedInstance.GetValueForKey("ERROR", false), LocalizationManager.SharedInstance.GetValueForKey("PASSWORD_TOO_SHORT", false),
               this, true, true);
            return;
        }
        // The loading panel appears only once the input has passed both checks.
        LoadingPanel.instance.EnableDisableObject(true);
        _SignInWithWelsanoAccount(strEmail, strPassword);
    }
	 
	/// <summary>
	/// The body carries the email, password, advertising id and game-center user id. The success or
	/// failure outcome is decided by SetLoggedState, not by the HTTP call.
	/// </summary>
	private void _SignInWithWelsanoAccount(string _email, string _pwd)
	{
        var crh = new CSRequestHelper()
        {
            Uri = RestApi.getAPI_welsanoUserLogin(),
            Method = "PUT",
            Headers = GameManager.Instance.getGameData().buildAuthDict(),
            Body = new LoginResponse.WelsanoLoginInputParams()
            {
                email = _email,
                password = _pwd,
                adId = AdvertisingID.getAdvertisingID(),
                gameCenterId = SocialManager.SharedInstance.GetUserID()
            }
        };
        ClientServerManager.SendServerCall<string>(crh, (response =>
        {
            // The loading panel and splash background go on as soon as the reply arrives. Only the
            // failure branch turns them off; on success they stay up while the chapter state takes
            // over.
            LoadingPanel.instance.EnableDisableObject(true, false);          
            LoadingPanel.instance.EnableSplashBackground(true);
            LoginResponse.RootObject loginResponse = JsonUtility.FromJson<LoginResponse.RootObject>(response);
            if (GameManager.Instance.getGameData().SetLoggedState(loginResponse))
            {                
                GameManager.Instance.SwitchTo(GameManager.GAMESTATE_CHAPTERS);
                // Clearing both fields after a successful sign-in means the next visit to this
                // screen starts empty.
                EnableDisableObject(false); 
                inputEmailAddress.text = string.Empty;
                inputPassword.text = string.Empty;                
            }
            else
            {
					LoadingPanel.instance.EnableDisableObject(false);
					LoadingPanel.instance.EnableSplashBackground(false);
					// Only the first server error is shown; a failed reply with no errors ends
					// silently.
					if (loginResponse.errors != null && loginResponse.errors.Count > 0)
					{

						PopupScreen.instance.DisplayPopupClickEvent(
							LocalizationManager.SharedInstance.GetValueForKey("ERROR", false), loginResponse.errors[0],
							this, true, true);
					}
            }
        }), true);

	}

    /// <summary>
    /// Both handlers are attached before the login starts. Each handler removes both, so whichever
    /// fires first ends the subscription and a later click does not stack duplicates.
    /// </summary>
    public void LoginWithFacebookClickEvent()
    {
        Debug.Log("@@@@@@@ LoginWithFacebookClickEvent .......................");
        AudioManager.Instance.PlayButtonClickedSound();
        
        FBManager.Instance.OnFacebookProfileLoaded += LoginUserWithFB;
        FBManager.Instance.OnFacebookProfileError += HandleOnFacebookProfileError;
        FBManager.Instance.LoginWithReadPerm();
    }

    /// <summary>
    /// Opens the recovery screen and hides this one, without a click sound.
    /// </summary>
    public void RecoverAPasswordClickEvent()
    {
        RecoverPasswordScreen.instance.EnableDisableObject(true);
        EnableDisableObject(false);
    }

    public void CloseClickEvent()
    {
       
        AudioManager.Instance.PlayButtonClickedSound();
        EnableDisableObject(false);
    }
    #endregion // UNITY_CALLBACKS

    #region PRIVATE_METHODS

    private void LoginUserWithFB(string accToken, string fbID, string fbEmail, string fbUsername)
    {
        FBManager.Instance.OnFacebookProfileLoaded -= LoginUserWithFB;
        FBManager.Instance.OnFacebookProfileError -= HandleOnFacebookProfileError;
        _LoginUserWithFB(accToken, fbID, fbEmail, fbUsername);
    }

    /// <summary>
    /// A profile error is only logged; the player sees no popup and stays on this screen.
    /// </summary>
    private void HandleOnFacebookProfileError(int code)
    {
        FBManager.Instance.OnFacebookProfileLoaded -= LoginUserWithFB;
        FBManager.Instance.OnFacebookProfileError -= HandleOnFacebookProfileError;
        Debug.Log("HandleOnFacebookProfileError = " + code);
    }

    /// <summary>
    /// Sends the Facebook id, email, username and access token with the advertising and game-center
    /// ids. Unlike the email path, it leaves the input fields untouched and checks errors through
    /// Response_HasErrors.
    /// </summary>
    private void _LoginUserWithFB(string accToken, string fbID, string fbEmail, string fbUsername)
    {
        var crh = new CSRequestHelper()
        {
            Uri = RestApi.getAPI_FbLoginUser(),
            Method = "PUT",
            Headers = GameManager.Instance.getGameData().buildAuthDict(),
            Body = new LoginResponse.FBInputParams()
            {
                facebook_id = fbID,
                email = fbEmail,
                adId = AdvertisingID.getAdvertisingID(),
                username = fbUsername,
                accessToken = accToken,
                gameCenterId = SocialManager.SharedInstance.GetUserID()
            }
        };
        ClientServerManager.SendServerCall<string>(crh, (response =>
        {
            LoadingPanel.instance.EnableDisableObject(true, false);
            LoadingPanel.instance.EnableSplashBackground(true);
            LoginResponse.RootObject loginResponse = JsonUtility.FromJson<LoginResponse.RootObject>(response);
            if (GameManager.Instance.getGameData().SetLoggedState(loginResponse))
            {
                GameManager.Instance.SwitchTo(GameManager.GAMESTATE_CHAPTERS);
                EnableDisableObject(false);   
            }
            else
            {
                LoadingPanel.instance.EnableDisableObject(false);
                LoadingPanel.instance.EnableSplashBackground(false);
                if (GameManager.Instance.Response_HasErrors(loginResponse))
                {   
                    // Errors are shown only when Response_HasErrors reports them; otherwise a
                    // failed login ends without a message. OK stays on this screen: no one is signed in.
                    GameManager.Instance.Response_ShowErrors("getAPI_FbLoginUser", loginResponse, false);
                    return;
                }           
            }
        }), true);
    }

    #endregion // PRIVATE_METHODS
}
