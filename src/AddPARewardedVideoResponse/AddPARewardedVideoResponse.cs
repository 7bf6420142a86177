/*
 * Holds the reply to adding rewarded-video points: the granted reward plus a full avatar snapshot.
 * RootObject inherits errors, failback, status and session from poco.BaseRootObject. The types
 * only nest, from RootObject to Payload to Avatar and on to its counters, mobile data and ad
 * settings, and they carry no logic.
 */
using System;
using System.Collections.Generic;

namespace AddPARewardedVideoResponse {
    [Serializable]
    public class RewardsCounters
    {
        public int video;
        public int woobi;
    }

    [Serializable]
    public class Notification
    {
        public bool game;
    }

    [Serializable]
    public class MobileData
    {
        public Notification notification;
    }

    [Serializable]
    public class Game
    {
        public bool enable;
        public int timer;
        public int step;
    }

    [Serializable]
    public class Ranking
    {
        public bool enable;
        public int timer;
    }

    [Serializable]
    public class Chest
    {
        public bool enable;
        public int timer;
    }

    [Serializable]
    public class Ads
    {
        public Game game;
        public Ranking ranking;
        public Chest chest;
    }

    [Serializable]
    public class Avatar
    {
        public int id;
        public int chapter_id;
        public int level;
        /// <summary>
        /// xp and the other object-typed fields take whatever value the deserializer assigns, so a
        /// caller must test or cast the type before using it.
        /// </summary>
        public object xp;
        public string country;
        public int energy_daily;
        public int energy_premium;
        public int slot;
        public int rewards_points;
        public RewardsCounters rewards_counters;
        public int notifications_unread;
        public object device_id;
        public object ad_id;
        public object udid;
        public object game_center_id;
        public object token_guest;
        public object referral_code;
        public object referral_id;
        public object referral_completed;
        public MobileData mobile_data;
        public object rewarded_daily_at;
        public object rated_at;
        public string created_at;
        public string updated_at;
        public string name;
        public List<object> purchases;
        public Ads ads;
        /// <summary>
        /// counterVideoReward is camelCase while the fields around it are snake_case, so a
        /// serializer that binds by name fills it only from a key spelled exactly that way.
        /// </summary>
        public int counterVideoReward;
    }

    [Serializable]
    public class Payload
    {
        /// <summary>
        /// reward is read from Payload, apart from the avatar's own rewards_points and energy
        /// values.
        /// </summary>
        public int reward;
        public Avatar avatar;
    }

    [Serializable]
    public class RootObject : poco.BaseRootObject
    {
        public Payload payload;
    }
}
