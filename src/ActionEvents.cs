/*
 * Holds four static game-wide events, each with its own raiser. A raiser first checks for
 * listeners, so raising an event nobody subscribed to does nothing. Handlers run synchronously on
 * the caller's thread.
 */
using System;

/// <summary>
/// Game-wide events; each raiser fires its event when anyone listens.
/// </summary>
public static class ActionEvents
{
    public static event Action OnLoadGameData;
    public static event Action OnLogoutPlayer;
    public static event Action OnChestRewardAvailable;
    public static event Action OnLanguageChanged;

    public static void LoadGameData() { if (OnLoadGameData != null) OnLoadGameData(); }
    public static void LogoutPlayer() { if (OnLogoutPlayer != null) OnLogoutPlayer(); }
    public static void ChestRewardIsAvailable() { if (OnChestRewardAvailable != null) OnChestRewardAvailable(); }
    public static void LanguageChanged() { if (OnLanguageChanged != null) OnLanguageChanged(); }
}
