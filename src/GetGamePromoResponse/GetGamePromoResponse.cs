/*
 * Serializable promo data for a single game: the root payload holds one Game with id, icon, name
 * and excerpt, plus a Url that keeps separate android and ios strings next to a tracking string.
 */
using Assets.Scripts.Api;
using Assets.Scripts;
using System;

namespace GetGamePromoResponse {
    [Serializable]
    public class Url
    {
        public string android;
        public string ios;
        public string tracking;
    }

    [Serializable]
    public class Game
    {
        public int id;
        public string icon;
        public string name;
        public string excerpt;
        public Url url;
    }


    [Serializable]
    public class Payload
    {
        public Game game;
    }
    [Serializable]
    public class RootObject : poco.BaseRootObject
    {
		public Payload payload;
    }
}
