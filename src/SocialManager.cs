using UnityEngine;

/// <summary>
/// The platform's game services sign-in, through the engine's social API.
/// </summary>
public class SocialManager
{
    private static SocialManager _instance;

    public static SocialManager SharedInstance
    {
        get
        {
            if (_instance == null) _instance = new SocialManager();
            return _instance;
        }
    }

    public void AuthenticateUser()
    {
        Social.localUser.Authenticate(success => Debug.Log("Social authenticated: " + success));
    }

    public string GetUserID()
    {
        return Social.localUser.id;
    }
}
