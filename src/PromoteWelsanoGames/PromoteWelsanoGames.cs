/*
 * Serializable single-promotion data: the payload has a type string and one Item with name, logo,
 * button, url, an Asset and a Store. These classes mirror OurGamesResponse but are separate types,
 * so values cannot pass between the two without copying field by field.
 */
using Assets.Scripts.Api;
using Assets.Scripts;
using System;

namespace PromoteWelsanoGames {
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

    [Serializable]
    public class Item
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
        public Item item;
    }
    [Serializable]
    public class RootObject : poco.BaseRootObject
    {
        public Payload payload;
    }
}
