/*
 * Models the bank reply: a list of purchasable items and bestProductIndex, on top of the shared
 * poco.BaseRootObject fields.
 */
using System;
using System.Collections.Generic;

namespace BankResponse {
    [Serializable]
    public class Item
    {
        public string id;
        public string title;
        public string image;
        public string description;
        public int bonus;
        public double price;
        public string type;
        public int reward_default;
        public int reward;
        public int displayOrder;
    }

    [Serializable]
    public class Payload
    {
        public List<Item> items;
        /// <summary>
        /// bestProductIndex is a plain int index into items, so callers must check it against
        /// items.Count before indexing.
        /// </summary>
        public int bestProductIndex;
    }

    [Serializable]
    public class RootObject : poco.BaseRootObject
    {
        public Payload payload;
    }
}
