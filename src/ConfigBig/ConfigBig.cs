/*
 * Describes the large configuration reply under poco.BaseRootObject: game settings with update
 * fields, UX player, language and plugin sections, a colour theme, links, and ad mediation. Many
 * section names recur at different depths, so the classes carry numbered names such as Game2,
 * Game3, Chapter2, Block2 to Block4, Share2, Share3, Ios2, Header2, Rewards2, Energy2, Energy3 and
 * Plugins2, while the field names keep the section names. Mediation pairs per-network ids and ad
 * units with per-format setups that order networks per platform. Nothing here has behaviour;
 * readers walk the tree down from RootObject.payload.
 */
using System;
using System.Collections.Generic;

namespace ConfigBig {
    [Serializable]
    public class VideoReward
    {
        /// <summary>
        /// enable, max and amount also appear together on Rewards; the two are separate objects at
        /// different paths.
        /// </summary>
        public bool enable;
        public int max;
        public int amount;
    }

    /// <summary>
    /// Bank.@default is this record with name, code and language_id, whereas Languages.@default is
    /// only a string.
    /// </summary>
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
        /// As elsewhere, @ lets the keyword default be used as the field name.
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

    /// <summary>
    /// Ios2 splits values by device with iPhone and iPad ints. Woobi holds both shapes:
    /// platform.ios uses Ios, and its own ios field uses Ios2.
    /// </summary>
    [Serializable]
    public class Ios2
    {
        public int iPhone;
        public int iPad;
    }

    [Serializable]
    public class Woobi
    {
        public int id;
        public bool enable;
        /// <summary>
        /// url is a single string beside urls, which splits web and mobile.
        /// </summary>
        public string url;
        public Urls urls;
        public Platform platform;
        public Ios2 ios;
    }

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

    /// <summary>
    /// Rewards mixes its own enable, max and amount with nested video, game, gameplay and incentive
    /// sections.
    /// </summary>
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

    /// <summary>
    /// Collect, Ranking, Profil, Notification, Share, Dollars, Header, Block, Block2 to Block4,
    /// Interstitial, Footer, Header2, Report, History, Title, Energy, Dressing and Game2 each hold
    /// only an enable flag and differ only by class name.
    /// </summary>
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

    /// <summary>
    /// Ads.web has a chapter with header and block plus a share block, while Ads.mobile has a
    /// chapter with only a block, a share block, a game interstitial, a footer and a header, each
    /// through its own numbered class.
    /// </summary>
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

    /// <summary>
    /// Options has its own enable beside report and history; the parent flag and each child flag
    /// are separate values, and a caller reads whichever it needs.
    /// </summary>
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

    /// <summary>
    /// Energy2 sits under Player.energy; Energy itself is the enable switch of another section.
    /// </summary>
    [Serializable]
    public class Energy2
    {
        public int daily;
    }

    [Serializable]
    public class Player
    {
        public Energy2 energy;
    }

    /// <summary>
    /// availables pairs each code with its name; items lists the codes in the same order.
    /// </summary>
    [Serializable]
    public class Languages
    {
        public List<Item> availables;
        public List<string> items;
        public string @default;
    }

    [Serializable]
    public class Dressing
    {
        public bool enable;
    }

    [Serializable]
    public class Amount
    {
        public int min;
        public int max;
    }

    /// <summary>
    /// Energy3 sits under Rewards2.energy, the gatcha chest range.
    /// </summary>
    [Serializable]
    public class Energy3
    {
        public Amount amount;
    }

    /// <summary>
    /// Rewards2 sits under Gatcha.rewards; Rewards sits under Plugins.rewards.
    /// </summary>
    [Serializable]
    public class Rewards2
    {
        public Energy3 energy;
    }

    [Serializable]
    public class Gatcha
    {
        public Rewards2 rewards;
    }

    /// <summary>
    /// Plugins sits under Ux.plugins; Plugins2 under Game.plugins.
    /// </summary>
    [Serializable]
    public class Plugins
    {
        public Collect collect;
        public Dressing dressing;
        public Rewards rewards;
        public Gatcha gatcha;
    }

    [Serializable]
    public class Ux
    {
        public Player player;
        public Languages languages;
        public Plugins plugins;
    }

    [Serializable]
    public class EventToken
    {
        public string purchase;
    }

    [Serializable]
    public class Adjust
    {
        public string appToken;
        public EventToken eventToken;
    }

    [Serializable]
    public class Plugins2
    {
        public Adjust adjust;
    }

    /// <summary>
    /// updateRequired and updateForce are strings: a non-empty updateRequired asks for the update popup, and updateForce reads as a bool.
    /// </summary>
    [Serializable]
    public class Game
    {
        public string appCacheVersion;
        public string updateRequired;
        public string updateForce;
        public Ux ux;
        public Plugins2 plugins;
    }

    /// <summary>
    /// One colour string per UICssClass member, e.g. "#FF5200" or "#FF520080".
    /// </summary>
    [Serializable]
    public class Theme
    {
        /// <summary>
        /// Values stay strings, and no colour parsing happens in this type.
        /// </summary>
        public string bank_bottom_pa_background;
        public string bank_bottom_pa_text_color;
        public string bank_button_background;
        public string bank_button_text_color;
        public string bank_ribbon_background_color;
        public string bank_ribbon_text_color;
        public string bank_top_image_pa_text_color;
        public string chapter_list_button_background_color;
        public string chapter_list_button_text_color;
        public string chapter_title_screen_description_text_color;
        public string chapter_title_screen_no_text_color;
        public string dress_ribbon_background_color;
        public string dress_ribbon_text_color;
        public string free_pa_background_color;
        public string free_pa_button_background_color;
        public string free_pa_button_text_color;
        public string gameplay_answers_choice_background_color;
        public string gameplay_answers_choice_text_color;
        public string gameplay_icon_color;
        public string gameplay_label_female_background_color;
        public string gameplay_label_male_background_color;
        public string homepage_button_connect_background_color;
        public string homepage_button_connect_text_color;
        public string homepage_button_play_background_color;
        public string homepage_button_play_text_color;
        public string left_menu_bank_text_color;
        public string left_menu_energy_daily_background_color;
        public string left_menu_energy_daily_text_color;
        public string left_menu_energy_premium_background_color;
        public string left_menu_energy_premium_text_color;
        public string left_menu_text_color;
        public string popup_dialog_background_color;
        public string popup_dialog_button_background_color;
        public string popup_dialog_button_text_color;
        public string popup_dialog_text_color;
        public string right_menu_background_color;
        public string right_menu_icon_color;
        public string right_menu_text_color;
    }

    [Serializable]
    public class Ui
    {
        public Theme theme;
    }

    [Serializable]
    public class Links
    {
        public string actu;
    }

    /// <summary>
    /// A value per platform; the game reads the android one.
    /// </summary>
    [Serializable]
    public class PlatformValue
    {
        public string android;
        public string ios;
    }

    [Serializable]
    public class PlatformList
    {
        /// <summary>
        /// PlatformList keeps a list per platform and is used only for SetupItem.order.
        /// </summary>
        public List<string> android;
        public List<string> ios;
    }

    /// <summary>
    /// One ad format of a network: its placement (or AppLovin zone) and the shows left today.
    /// </summary>
    [Serializable]
    public class AdUnit
    {
        public PlatformValue placementId;
        public PlatformValue zones;
        public int limit;
    }

    [Serializable]
    public class Network
    {
        /// <summary>
        /// All six networks in Networks share this one shape: three per-platform ids and four ad
        /// units.
        /// </summary>
        public PlatformValue appId;
        public PlatformValue appSignature;
        public PlatformValue gameId;
        public AdUnit interstitial;
        public AdUnit rewardVideo;
        public AdUnit banner;
        public AdUnit nativeAd;
    }

    [Serializable]
    public class Networks
    {
        public Network admob;
        public Network facebook;
        public Network unityads;
        public Network chartboost;
        public Network vungle;
        public Network applovin;
    }

    /// <summary>
    /// Networks are tried in order; failback is used when none of them shows.
    /// </summary>
    [Serializable]
    public class SetupItem
    {
        public PlatformList order;
        public PlatformValue failback;
    }

    [Serializable]
    public class Setup
    {
        /// <summary>
        /// Setup has one SetupItem per ad format, matching the four AdUnit fields of Network:
        /// interstitial, rewardVideo, banner and nativeAd.
        /// </summary>
        public SetupItem interstitial;
        public SetupItem rewardVideo;
        public SetupItem banner;
        public SetupItem nativeAd;
    }

    [Serializable]
    public class Mediation
    {
        /// <summary>
        /// networks holds ids and ad units per network, and setup holds the per-format network
        /// order and failback.
        /// </summary>
        public Networks networks;
        public Setup setup;
    }

    [Serializable]
    public class Payload
    {
        public Game game;
        public Ui ui;
        public Links links;
        public Mediation mediation;
    }

    [Serializable]
    public class RootObject : poco.BaseRootObject
    {
        public Payload payload;
    }
}
