/*
 * Pairs a username with an Avatar whose shape follows GetUsersCurrentAvatar. Several avatar fields
 * have firmer types here: referral_code is a string, and referral_id and xp are ints.
 * referral_completed nests a PA object that holds an integer facebook_like. Like the other files,
 * the root derives from poco.BaseRootObject and adds only the payload.
 */
using System.Collections.Generic;
using Assets.Scripts.Api;

namespace PutAvatarUsernameResponse
{
    public class PA
    {
        public int facebook_like;
    }
        
    public class ReferralCompleted
    {
        /// <summary>
        /// The field has the same name as its type, PA. Inside ReferralCompleted, the bare name PA
        /// can mean either the field or the type, depending on where it is used.
        /// </summary>
        public PA PA;
    }
        
    public class RewardsCounters
    {
        public int video;
        public int woobi;
    }
        
    public class Notification
    {
        public bool game;
    }
        
    public class MobileData
    {
        public Notification notification;
    }
        
    public class Game
    {
        public bool enable;
        public int timer;
        public int step;
    }
        
    public class Ranking
    {
        public bool enable;
        public int timer;
    }
        
    public class Chest
    {
        public bool enable;
        public int timer;
    }
        
    public class Ads
    {
        public Game game;
        public Ranking ranking;
        public Chest chest;
    }
        
    public class Avatar
    {
        public int id;
        /// <summary>
        /// device_id and udid are typed object here, while GetUsersCurrentAvatar types them as
        /// string.
        /// </summary>
        public  object device_id;
        public string ad_id;
        public object udid;
        public string referral_code;
        public ReferralCompleted referral_completed;
        public int referral_id;
        public int chapter_id;
        public string country;
        public int energy_daily;
        public int energy_premium;
        public int slot;
        public int rewards_points;
        public RewardsCounters rewards_counters;
        public int level;
        public int xp;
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
        
    public class Payload
    {
        public string username;
        public Avatar avatar;
    }
        
    public class RootObject : poco.BaseRootObject
    {
        public Payload payload;
    }
}
