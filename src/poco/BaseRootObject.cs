/*
 * Defines poco.BaseRootObject, the common envelope that each response RootObject in these
 * namespaces derives from: an errors list, a failback message with a logout flag, a status string,
 * and session state with avatar energy and ad switches.
 */
using System;
using System.Collections.Generic;

namespace poco {
    [Serializable]
    public class Ads
    {
        public bool intertistial;
        public bool banner;
        public bool native;
    }

    /// <summary>
    /// poco.Avatar holds only ids and energy and is a separate type from
    /// AddPARewardedVideoResponse.Avatar.
    /// </summary>
    [Serializable]
    public class Avatar
    {
        public int id;
        public int energy_daily;
        public int energy_premium;
        public int chapter_id;
    }

    [Serializable]
    public class Session
    {
        public bool promote;
        public bool dailyRewards;
        public Avatar avatar;
        public bool expired;
        public Ads ads;
    }

    [Serializable]
    public class Failback
    {
        public string message;
        public bool logout;
    }

    [Serializable]
    public class BaseRootObject
    {
        public List<string> errors;
        public Failback failback;
        public string status;
        public Session session;
    }

}
