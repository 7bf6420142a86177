/*
 * Serializable avatar state: the root payload is a flat avatar record with identifiers, chapter,
 * energy, slot, reward points, level and timestamps. Nested groups hold reward counters,
 * notification settings and ad options. Ads nests three groups that each have an enable flag and a
 * timer, and Game adds a step. Several fields are typed object, so no concrete type is fixed for
 * them here.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Api;
using Assets.Scripts;

namespace GetUsersCurrentAvatar {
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

    /// <summary>
    /// Has the same field set as InAppPurchaseResponse.Avatar and RandomChestResponse.Open.Avatar,
    /// but each is a separate class, so a field added here must be added to the others by hand.
    /// </summary>
    [Serializable]
    public class Payload
    {
        public int id;
        public string device_id;
        public string ad_id;
        public string udid;
        /// <summary>
        /// The referral fields, xp, rewarded_daily_at and rated_at are typed object, while
        /// PutAvatarUsernameResponse gives referral_code a string type and xp an int type.
        /// </summary>
        public object referral_code;
        public object referral_completed;
        public object referral_id;
        public int chapter_id;
        public string country;
        public int energy_daily;
        public int energy_premium;
        public int slot;
        public int rewards_points;
        public RewardsCounters rewards_counters;
        public int level;
        public object xp;
        public int notifications_unread;
        public MobileData mobile_data;
        public object rewarded_daily_at;
        public object rated_at;
        public string created_at;
        public string updated_at;
        public string name;
        public List<object> purchases;
        public Ads ads;
        public int counterVideoReward;
    }

    [Serializable]
    public class RootObject : poco.BaseRootObject
    {
        public Payload payload;
    }
}
