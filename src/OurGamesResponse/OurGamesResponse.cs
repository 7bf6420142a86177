/*
 * Serializable list of promoted games: the payload has a type string and a list of Items. Each
 * item has a name, logo, button, url, an Asset with src and type, and a Store holding separate
 * android and ios strings.
 */
using System.Collections.Generic;
using Assets.Scripts.Api;
using Assets.Scripts;
using System;

namespace OurGamesResponse
{
    [Serializable]
    public class Store
    {
        public string android;
        public string ios;
    }

    [Serializable]
    public class Asset
    {
        public string src;
        public string type;
    }

    /// <summary>
    /// One entry per promoted game; PromoteWelsanoGames carries the same shape as a single item.
    /// </summary>
    [Serializable]
    public class Items
    {
        public string name;
        public string logo;
        public string button;
        public string url;
        public Asset asset;
        public Store store;
    }

    [Serializable]
    public class Payload
    {
        public string type;
        public List<Items> items;
    }

    [Serializable]
    public class RootObject : poco.BaseRootObject
    {
        public Payload payload;
    }
}
