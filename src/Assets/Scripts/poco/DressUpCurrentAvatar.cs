using System;
using System.Collections.Generic;

namespace Assets.Scripts.poco.DressUpCurrentAvatar
{
    [Serializable]
    public class Item
    {
        public int id;
    }

    [Serializable]
    public class Payload
    {
        public List<Item> bodies;
        public List<Item> dressup;
        /// <summary>
        /// Scale of the avatar layers; the screen draws each layer at 1.7 times it.
        /// </summary>
        public float ratio;
    }

    [Serializable]
    public class RootObject : global::poco.BaseRootObject
    {
        public Payload payload;
    }
}
