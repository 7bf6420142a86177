/*
 * Serializable chest data split into three nested namespaces, each with its own RootObject and
 * Payload. Timer returns an integer timer, a slim Avatar with id, both energy counts and chapter,
 * and a list of collectables with id and path. Open returns an opened string, an energy amount, a
 * full Avatar and a list of reward Items. WatchVideo returns a message and a slim avatar shaped
 * like the one in Timer.
 */
using System.Collections.Generic;
using Assets.Scripts.Api;
using System;
using Assets.Scripts;

namespace RandomChestResponse
{
    namespace Timer
    {
        [Serializable]
        public class Collectable
        {
            public int id;
            public string path;
        }

        [Serializable]
        public class Payload
        {
            public int timer;
            /// <summary>
            /// Refers to Timer.Avatar declared below, not Open.Avatar, because the name resolves
            /// inside the enclosing namespace first.
            /// </summary>
            public Avatar avatar;
            public List<Collectable> collectables;
        }

        /// <summary>
        /// A slim avatar with only id, both energy pools and chapter. WatchVideo declares an
        /// identical but separate class, so values cannot be assigned across the two.
        /// </summary>
        [Serializable]
        public class Avatar
        {
            public int id;
            public int energy_premium;
            public int energy_daily;
            public int chapter_id;
        }

        /// <summary>
        /// Each nested namespace has its own RootObject. Code outside them must name the namespace,
        /// such as Timer.RootObject, to pick which shape to read.
        /// </summary>
        [Serializable]
        public class RootObject : poco.BaseRootObject
        {
            public Payload payload;
        }
    }

    namespace Open
    {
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
        /// A full avatar with the same fields as GetUsersCurrentAvatar.Payload, built on this
        /// namespace's own copies of the nested helper classes.
        /// </summary>
        [Serializable]
        public class Avatar
        {
            public int id;
            public string device_id;
            public string ad_id;
            public string udid;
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

        /// <summary>
        /// A reward entry: type and energyType are strings, value is an integer amount, and asset
        /// is a string.
        /// </summary>
        [Serializable]
        public class Item
        {
            public string type;
            public string energyType;
            public int value;
            public string asset;
        }

        [Serializable]
        public class Payload
        {
            /// <summary>
            /// opened is a string rather than a flag. energy is an integer kept apart from the
            /// avatar's energy_daily and energy_premium.
            /// </summary>
            public string opened;
            public int energy;
            public Avatar avatar;
            public List<Item> items;
        }

        [Serializable]
        public class RootObject : poco.BaseRootObject
        {
            public Payload payload;
        }    
    }

    namespace WatchVideo
    {
        [Serializable]
        public class Payload
        {
            public string message;
            /// <summary>
            /// Resolves to WatchVideo.Avatar below, which matches Timer.Avatar field for field.
            /// </summary>
            public Avatar avatar;
        }

        [Serializable]
        public class Avatar
        {
            public int id;
            public int energy_premium;
            public int energy_daily;
            public int chapter_id;
        }

        [Serializable]
        public class RootObject : poco.BaseRootObject
        {
            public Payload payload;
        }
    }
}
