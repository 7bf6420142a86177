/*
 * Builds URLs for the game server's routes. Each method appends a fixed path, some with an id or a
 * query, to the base taken from the settings' apiBaseUrl. The base is read on every call, so a
 * changed configJSON takes effect at once. No request is made here; callers pass the URL to the
 * client.
 */
namespace Assets.Scripts.Api
{
    /// <summary>
    /// One method a route of the game server. The base URL is the settings' apiBaseUrl.
    /// </summary>
    public static class RestApi
    {
        /// <summary>
        /// All trailing slashes are removed, so a base ending in "/" plus "/config" yields a single
        /// slash. An empty setting gives relative paths such as "/config".
        /// </summary>
        static string Base { get { return Config.GetConfigString("apiBaseUrl").TrimEnd('/'); } }

        public static string getAPI_BigConfiguration() { return Base + "/config"; }
        /// <summary>
        /// The locale code from Utils forms the last segment of the path.
        /// </summary>
        public static string getAPI_downloadLocalization() { return Base + "/localization/" + Utils.GetLocaleCode(); }

        public static string getAPI_GuestLogin() { return Base + "/auth/guest"; }
        public static string getAPI_welsanoUserLogin() { return Base + "/auth/welsano"; }
        public static string getAPI_FbLoginUser() { return Base + "/auth/facebook/login"; }
        public static string getAPI_FbRegisterUser() { return Base + "/auth/facebook/register"; }
        public static string getAPI_RecoverPassword() { return Base + "/auth/password"; }
        /// <summary>
        /// The route is /auth itself, with no further segment.
        /// </summary>
        public static string getAPI_deleteAuth_Logout() { return Base + "/auth"; }
        public static string getAPI_deleteAccountThisGame() { return Base + "/account/game"; }
        /// <summary>
        /// Deleting all accounts uses the /account root, while deleting this game's account adds
        /// /game.
        /// </summary>
        public static string getAPI_deleteAccountAllGames() { return Base + "/account"; }

        /// <summary>
        /// The avatar id is written in decimal in the path; for example, avatar 7 gives
        /// /avatars/7/username.
        /// </summary>
        public static string getAPI_GetUserName(int avatarId) { return Base + "/avatars/" + avatarId + "/username"; }
        /// <summary>
        /// The username is trimmed and then percent-escaped, so " Ann Lee " becomes
        /// username=Ann%20Lee.
        /// </summary>
        public static string postAPI_PostUpdateUserName(int avatarId, string username) { return Base + "/avatars/" + avatarId + "/username?username=" + System.Uri.EscapeDataString(username.Trim()); }
        public static string getAPI_deleteAvatarsCurrentCache() { return Base + "/avatars/current/cache"; }

        public static string getAPI_GetChaptersGroupList() { return Base + "/chapters/groups"; }
        /// <summary>
        /// All chapter routes share the /chapters/{id}/ prefix and differ only in their last
        /// segment.
        /// </summary>
        public static string getAPI_ChapterStart(int chapterId) { return Base + "/chapters/" + chapterId + "/start"; }
        public static string getAPI_ChapterRestart(int chapterId) { return Base + "/chapters/" + chapterId + "/restart"; }
        public static string getAPI_ChapterAssets(int chapterId) { return Base + "/chapters/" + chapterId + "/assets"; }
        public static string getAPI_ChapterPlan(int chapterId) { return Base + "/chapters/" + chapterId + "/plan"; }
        public static string getAPI_ChapterAnswer(int chapterId) { return Base + "/chapters/" + chapterId + "/answer"; }
        public static string getAPI_ChapterInput(int chapterId) { return Base + "/chapters/" + chapterId + "/input"; }

        public static string GetAPI_AddPAForRewardedVideo() { return Base + "/rewards/video"; }
        public static string GetAPI_GetCalendarData() { return Base + "/rewards/calendar"; }
        public static string getAPI_checkDailyReward() { return Base + "/rewards/daily"; }
        /// <summary>
        /// Booleans are sent as 1 or 0; avatar 7 with a watched video gives ?avatar=7&amp;video=1.
        /// </summary>
        public static string getAPI_openDailyReward(int avatarId, bool isVideoWatched) { return Base + "/rewards/daily/open?avatar=" + avatarId + "&video=" + (isVideoWatched ? 1 : 0); }
        public static string getAPI_checkRandomChest() { return Base + "/rewards/chest"; }
        public static string getAPI_openRandomChest() { return Base + "/rewards/chest/open"; }

        public static string getAPI_GetBankList() { return Base + "/bank"; }
        public static string getAPI_PurchaseIAP() { return Base + "/bank/purchase"; }

        public static string getAPI_GetFaqList() { return Base + "/support/faq"; }
        public static string getAPI_ContactSend() { return Base + "/support/contact"; }
        public static string getAPI_ReportSend() { return Base + "/support/report"; }

        public static string getAPI_AdEvent() { return Base + "/ads/event"; }

        public static string getAPI_GetPictures() { return Base + "/pictures"; }
        public static string getAPI_GetOurGames() { return Base + "/games"; }
        public static string getAPI_GetGamePromo() { return Base + "/games/promo"; }

        public static string getAPI_DressUp_ItemsAllShop() { return Base + "/dressup/items"; }
        public static string getAPI_DressUp_CategoriesAllShop() { return Base + "/dressup/categories"; }
        public static string getAPI_DressUp_ItemsAlreadyBuy() { return Base + "/dressup/owned"; }
        /// <summary>
        /// Getting and saving the dress-up avatar return the same URL, so only the request the
        /// caller makes with it can differ.
        /// </summary>
        public static string getAPI_DressUp_GetItemAvatar() { return Base + "/dressup/avatar"; }
        public static string getAPI_DressUp_SaveDressup() { return Base + "/dressup/avatar"; }
        /// <summary>
        /// For example, item 12 without a video gives /dressup/items/12/buy?video=0.
        /// </summary>
        public static string getAPI_DressUp_BuyingItems(int itemId, bool isVideoWatched) { return Base + "/dressup/items/" + itemId + "/buy?video=" + (isVideoWatched ? 1 : 0); }
    }
}
