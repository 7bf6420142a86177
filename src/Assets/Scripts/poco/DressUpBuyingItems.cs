/*
 * Reply to buying a dress-up item: the bought item's id and its price.
 */
using System;

namespace Assets.Scripts.poco.DressUpBuyingItems
{
    [Serializable]
    public class Payload
    {
        public int item_id;
        public int price;
    }

    [Serializable]
    public class RootObject : global::poco.BaseRootObject
    {
        public Payload payload;
    }
}
