using UnityEngine;

/// <summary>
/// Music and sound effects, each switched on or off in PlayerPrefs. No audio is played here: the
/// current music track is kept and each change is logged.
/// </summary>
public class AudioManager : MonoBehaviour
{
    private static AudioManager _instance;

    public static AudioManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameObject("_AudioManager").AddComponent<AudioManager>();
                DontDestroyOnLoad(_instance.gameObject);
            }
            return _instance;
        }
    }

    string currentTrack;

    public bool IsMusicEnabled() { return PlayerPrefs.GetInt("_settings_music", 1) == 1; }

    public bool IsSfxEnabled() { return PlayerPrefs.GetInt("_settings_sfx", 1) == 1; }

    public void ToggleMusicSettings()
    {
        PlayerPrefs.SetInt("_settings_music", IsMusicEnabled() ? 0 : 1);
        Debug.Log(IsMusicEnabled() ? "Music on: " + currentTrack : "Music off");
    }

    public void ToggleSfxSettings()
    {
        PlayerPrefs.SetInt("_settings_sfx", IsSfxEnabled() ? 0 : 1);
        Debug.Log(IsSfxEnabled() ? "Sound effects on" : "Sound effects off");
    }

    /// <summary>
    /// restart plays the track from its start even when it is already the current one.
    /// </summary>
    public void PlayBackgroundMusic(bool restart = false) { PlayMusic("background", restart); }

    public void PlayGamePlayMusic(bool restart = false) { PlayMusic("gameplay", restart); }

    void PlayMusic(string track, bool restart)
    {
        if (track == currentTrack && !restart) return;
        currentTrack = track;
        if (IsMusicEnabled()) Debug.Log("Music: " + track);
    }

    public void PlayButtonClickedSound(string sound = null)
    {
        if (IsSfxEnabled()) Debug.Log("Sound: " + (sound ?? "button_click"));
    }

    /// <summary>
    /// Nothing plays a downloaded sound, so there is none to stop.
    /// </summary>
    public void StopAssetCacheSound() { }
}
