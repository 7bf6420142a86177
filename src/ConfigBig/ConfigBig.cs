using System;

namespace ConfigBig {
    /// <summary>
    /// The types here form nested config sections rather than a reply root.
    /// </summary>
    [Serializable]
    public class VideoReward
    {
        public bool enable;
        public int max;
        public int amount;
    }

    [Serializable]
    public class Default
    {
        public string name;
        public string code;
        public int language_id;
    }

    [Serializable]
    public class Item
    {
        public string name;
        public string code;
    }

    [Serializable]
    public class Bank
    {
        public bool enable;
        public VideoReward videoReward;
        /// <summary>
        /// The @ lets default be a member name, and it binds to the JSON key default.
        /// </summary>
        public Default @default;
    }

    [Serializable]
    public class Requirement
    {
        public int views;
    }

    [Serializable]
    public class Lottery
    {
        public bool enable;
        public int amount;
        public Requirement requirement;
    }

    [Serializable]
    public class Video
    {
        public int maxPerDay;
        public int amount;
        public bool enable;
    }

    [Serializable]
    public class Urls
    {
        public string web;
        public string mobile;
    }

    [Serializable]
    public class Ios
    {
        /// <summary>
        /// These members bind only to JSON keys matching these exact names. Keys that don't match
        /// leave 0.
        /// </summary>
        public int __invalid_name__9;
        public int __invalid_name__8;
        public int __invalid_name__7;
        public int __invalid_name__6;
        public int __invalid_name__5;
    }

    [Serializable]
    public class Android
    {
        public int __invalid_name__5;
        public int __invalid_name__4;
        public int __invalid_name__3;
    }

    [Serializable]
    public class Platform
    {
        public Ios ios;
        public Android android;
    }

    [Serializable]
    public class Ios2
    {
        public int iPhone;
        public int iPad;
    }

    /// <summary>
    /// There are two iOS shapes here. platform.ios is Ios, while the direct ios member is Ios2 with
    /// iPhone and iPad ints.
    /// </summary>
    [Serializable]
    public class Woobi
    {
        public int id;
        public bool enable;
        public string url;
        public Urls urls;
        public Platform platform;
        public Ios2 ios;
    }

    /// <summary>
    /// Numbered types keep same-named JSON objects apart by their path. Game2 sits under
    /// Rewards.game, and Game3 under Mobile.game.
    /// </summary>
    [Serializable]
    public class Game2
    {
        public bool enable;
    }

    [Serializable]
    public class GamePlay
    {
        public int chapter;
    }

    [Serializable]
    public class Incentive
    {
        public int download;
    }

    [Serializable]
    public class Rewards
    {
        public bool enable;
        public int max;
        public int amount;
        public Video video;
        public Game2 game;
        public GamePlay gameplay;
        public Incentive incentive;
    }

    [Serializable]
    public class Collect
    {
        public bool enable;
    }

    [Serializable]
    public class Ranking
    {
        public bool enable;
    }

    [Serializable]
    public class Profil
    {
        public bool enable;
    }

    [Serializable]
    public class Notification
    {
        public bool enable;
    }

    [Serializable]
    public class Share
    {
        public bool enable;
    }

    [Serializable]
    public class Dollars
    {
        public bool enable;
    }

    [Serializable]
    public class Header
    {
        public bool enable;
    }

    [Serializable]
    public class Block
    {
        public bool enable;
    }

    [Serializable]
    public class Chapter
    {
        public Header header;
        public Block block;
    }

    /// <summary>
    /// Block2 sits under Web.share, Block3 under Mobile.chapter, and Block4 under Mobile.share.
    /// Block itself sits under Web.chapter.
    /// </summary>
    [Serializable]
    public class Block2
    {
        public bool enable;
    }

    [Serializable]
    public class Share2
    {
        public Block2 block;
    }

    [Serializable]
    public class Web
    {
        public Chapter chapter;
        public Share2 share;
    }

    [Serializable]
    public class Block3
    {
        public bool enable;
    }

    [Serializable]
    public class Chapter2
    {
        public Block3 block;
    }

    [Serializable]
    public class Block4
    {
        public bool enable;
    }

    [Serializable]
    public class Share3
    {
        public Block4 block;
    }

    [Serializable]
    public class Interstitial
    {
        public bool enable;
    }

    [Serializable]
    public class Game3
    {
        public Interstitial interstitial;
    }

    [Serializable]
    public class Footer
    {
        public bool enable;
    }

    /// <summary>
    /// Header2 sits under Mobile.header, while Header sits under Web.chapter.header.
    /// </summary>
    [Serializable]
    public class Header2
    {
        public bool enable;
    }

    [Serializable]
    public class Mobile
    {
        public Chapter2 chapter;
        public Share3 share;
        public Game3 game;
        public Footer footer;
        public Header2 header;
    }

    /// <summary>
    /// A section absent from the JSON leaves its reference null, not a disabled object. Check for
    /// null before reading enable.
    /// </summary>
    [Serializable]
    public class Ads
    {
        public Web web;
        public Mobile mobile;
    }

    [Serializable]
    public class Report
    {
        public bool enable;
    }

    [Serializable]
    public class History
    {
        public bool enable;
    }

    [Serializable]
    public class Options
    {
        public bool enable;
        public Report report;
        public History history;
    }

    [Serializable]
    public class Title
    {
        public bool enable;
    }

    [Serializable]
    public class Menu
    {
        public Options options;
        public Title title;
    }

    [Serializable]
    public class Energy
    {
        public bool enable;
    }

    [Serializable]
    public class Narrative
    {
        public string @default;
    }

    [Serializable]
    public class Keys
    {
        public string waiting;
    }

    [Serializable]
    public class Npc
    {
        public Keys keys;
    }

    [Serializable]
    public class Display
    {
        public Narrative narrative;
        public Npc npc;
    }
}
