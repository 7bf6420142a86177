/*
 * Reply listing every dress-up shop item with its category id, price and media;
 * GamePlayScreen.LoadCurrentDressing looks worn item ids up in this list to get each avatar
 * layer's image URL.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.poco.DressUpItemsAllShop
{
    [Serializable]
    public class Media
    {
        public string icon;
        public string image;
    }

    [Serializable]
    public class Item
    {
        public int id;
        public int item_category_id;
        public string name;
        public int price;
        public Media media;
    }

    [Serializable]
    public class Payload
    {
        public List<Item> items;
    }

    [Serializable]
    public class RootObject : global::poco.BaseRootObject
    {
        public Payload payload;
    }
}
