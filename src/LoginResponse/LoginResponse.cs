/*
 * Serializable login data and login request inputs. The root payload returns a message, a token
 * string and a User record with profile, currency, media and account-state fields. InputParams
 * holds adId and gameCenterId and renders itself through JsonUtility. Three subclasses add
 * Facebook credentials, email login fields and email signup fields, and each inherits the two base
 * fields.
 */
using System.Collections.Generic;
using Assets.Scripts.Api;
using System;
using UnityEngine;

namespace LoginResponse
{

   [Serializable]
    public class Media
   {
       public string picture;
       public string cover;
   }

   /// <summary>
   /// LoggedAt has no fields, so the logged_at member of User carries no data.
   /// </summary>
   [Serializable]
    public class LoggedAt
   {
       
   }

   [Serializable]
    public class User
   {
       public int id;
       public object device_id;
       public string ad_id;
       public bool guest;
       public string email;
       public string ip;
       public string country;
       public string username;
       public object gender;
       public object firstname;
       public object lastname;
       public string birthday;
       public int currency_soft;
       public int currency_hard;
       public Media media;
       public List<int> game_played_ids;
       public int purchases;
       public object facebook_id;
       public object referral_code;
       public object referral_completed;
       public object referral_id;
       public object description;
       public int notifications_unread;
       public object platforms;
       public object reset_password_code;
       public int state;
       public bool email_notification;
       public object password_reset_at;
       public object activated_at;
       public LoggedAt logged_at;
       public string created_at;
       public List<object> transactions;
   }

   [Serializable]
   public class Payload
   {
       public string message;
       public string token;
       public User user;
   }

   [Serializable]
   public class RootObject : poco.BaseRootObject
   {
       public Payload payload;

   }

    [Serializable]
    public class InputParams
    {
        public string adId;
        public string gameCenterId;

        /// <summary>
        /// Returns pretty-printed JsonUtility output of the instance. A subclass therefore prints
        /// its own fields along with the inherited adId and gameCenterId.
        /// </summary>
        public override string ToString()
        {
            return JsonUtility.ToJson(this, true);
        }
    }

    [Serializable]
    public class FBInputParams:InputParams
    {
        /// <summary>
        /// These fields use snake_case while the base uses camelCase, and JsonUtility writes each
        /// name exactly as declared.
        /// </summary>
        public string facebook_id;
        public string email;
        public string username;
        public string accessToken;
    }

    [Serializable]
    public class WelsanoLoginInputParams:InputParams
    {
        public string email;
        public string password;
    }

    [Serializable]
    public class WelsanoSignupInputParams:InputParams
    {
        public string email;
        public string password;
        public string username;
    }
}
