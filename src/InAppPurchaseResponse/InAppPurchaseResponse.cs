/*
 * Serializable purchase data: the root payload returns a message, an Avatar, the Purchase record
 * and a duplicate flag. The Avatar subtree repeats the shape used by GetUsersCurrentAvatar, and
 * this file declares its own copy of every nested class. A second group of classes describes
 * query, timing and version details. An abstract IAPInputParams base holds productId,
 * transactionId and clientVersion. An Android subclass extends it with a purchase token, and an
 * Apple subclass with a receipt.
 */
using System.Collections.Generic;
using Assets.Scripts.Api;
using Assets.Scripts;
using System;

namespace InAppPurchaseResponse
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
    /// The id is a string and the price a double, unlike the integer ids used elsewhere. currency
    /// accompanies the price, and reward and quantity are integers.
    /// </summary>
    [Serializable]
    public class Purchase
    {
        public string id;
        public string name;
        public string sku;
        public string category;
        public double price;
        public string currency;
        public int reward;
        public int quantity;
    }

    [Serializable]
    public class Payload
    {
        public string message;
        public Avatar avatar;
        public Purchase purchase;
        public bool duplicate;
    }
        
    /// <summary>
    /// Token, Claims and Connection declare no fields. They only mark where a nested object sits
    /// and hold no values of their own.
    /// </summary>
    [Serializable]
    public class Token
    {
           

    }
        
    [Serializable]
    public class Claims
    {
        
    }
        
    [Serializable]
    public class Connection
    {
    }

    /// <summary>
    /// One entry per recorded query: the sql text, its bindings list, a numeric time and the
    /// connection with its name.
    /// </summary>
    [Serializable]
    public class Query
    {
        public string sql;
        public List<object> bindings;
        public double time;
        public Connection connection;
        public string connectionName;
    }

    /// <summary>
    /// counter is an integer kept alongside the list, and the total time here is a string rather
    /// than a number.
    /// </summary>
    [Serializable]
    public class Queries
    {
        public int counter;
        public List<Query> queries;
        public string time;
    }

    /// <summary>
    /// Every phase duration is stored as a string, so any arithmetic needs parsing first.
    /// </summary>
    [Serializable]
    public class Timer
    {
        public string bootstrap;
        public string request;
        public string request_job;
        public string total;
    }

    [Serializable]
    public class Version
    {
        public string date;
        public string number;
        public string releases;
    }

    /// <summary>
    /// Groups the resource, host, token, claims, query log, timings, version and a phpversion
    /// string into one object.
    /// </summary>
    [Serializable]
    public class Debug
    {
        public string resource;
        public string host;
        public Token token;
        public Claims claims;
        public Queries queries;
        public Timer timer;
        public Version version;
        public string phpversion;
    }

    [Serializable]
    public class RootObject : poco.BaseRootObject
    {
        public Payload payload;
    }

    /// <summary>
    /// Being abstract, requests are built from one of the platform subclasses, which inherit these
    /// three shared fields.
    /// </summary>
    [Serializable]
    public abstract class IAPInputParams
    {
        public string productId;
        public string transactionId;
        public string clientVersion;
    }

    [Serializable]
    public class InputParamsAndroid : IAPInputParams
    {
            /// <summary>
            /// The Android variant adds the purchase token alongside the shared product,
            /// transaction and client version fields.
            /// </summary>
            public string purchaseToken;
    }

    [Serializable]
    public class InputParamsApple : IAPInputParams
    {
            /// <summary>
            /// The Apple variant adds the transaction receipt where the Android variant has a
            /// purchase token.
            /// </summary>
            public string transactionReceipt;
    }
}
