/*
 * Reply listing the ids of the dress-up items already bought, under the key dressing.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.poco.DressUpItemsAlreadyBought
{
    [Serializable]
    public class Item
    {
        public int id;
    }

    [Serializable]
    public class Payload
    {
        public List<Item> dressing;
    }

    [Serializable]
    public class RootObject : global::poco.BaseRootObject
    {
        public Payload payload;
    }
}
