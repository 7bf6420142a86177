using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>Steps the job tests share; they run inside a World run.</summary>
static class Steps
{
    public static void Do(params string[] commands) { foreach (var c in commands) Host.Execute(c); }
    public static GameData Data => GameManager.Instance.getGameData();
    public static string Popup => PopupScreen.instance.PopupState() ? PopupScreen.instance.txtText.text : null;
    public static bool Shown(MonoBehaviour screen) => screen.gameObject.activeInHierarchy;

    /// <summary>Plays as a guest from the title screen and turns down the rate-us question when it comes.</summary>
    public static void PlayAsGuest()
    {
        Host.Execute("click TitleScreen.PlayClickEvent");
        if (Host.Show().Contains("Popup: Rate us")) Host.Execute("click PopupScreen.OnButtonClickEvent 0");
    }

    public static void StartAsGuest(string url)
    {
        Host.Build(url);
        PlayAsGuest();
    }

    public static void OpenMyAccount() => Do("click ChapterScreen.SettingsButtonClickEvent", "click SettingsScreen.MyAccountClickEvent");

    /// <summary>The game server's answer to a call made with the player's own session, as another device would.</summary>
    public static JObject Api(string url, string method, string path, string body = null)
    {
        var rq = new HttpRequestMessage(new HttpMethod(method), url + "/" + path);
        foreach (var h in Data.buildAuthDict()) rq.Headers.TryAddWithoutValidation(h.Key, h.Value);
        if (body != null) rq.Content = new StringContent(body, Encoding.UTF8, "application/json");
        using var http = new HttpClient();
        return JObject.Parse(http.Send(rq).Content.ReadAsStringAsync().Result);
    }
}
