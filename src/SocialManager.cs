/// <summary>
/// The platform's game services sign-in. There are none off-device, so the user id stays empty.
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
    }

    public string GetUserID()
    {
        return string.Empty;
    }
}
