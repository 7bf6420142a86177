/*
 * Serializable picture page data: the payload lists Items, each with an id, a name, a media string
 * and an unlocked flag.
 */
using System.Collections.Generic;
using Assets.Scripts.Api;
using Assets.Scripts;
using System;

namespace PicturePageResponse
{
    [Serializable]
    public class Items
    {
        public int id;
        public string name;
        public string media;
        public bool unlocked;
    }
        
    [Serializable]
    public class Payload
    {
        public List<Items> items;
    }
        
    [Serializable]
    public class RootObject : poco.BaseRootObject
    {
        public Payload payload;
    }
}
