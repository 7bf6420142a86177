/*
 * Models a flat chapter list with a counters int; each item carries ids, text, state flags, prices
 * and lock flags, all under poco.BaseRootObject.
 */
using System;
using System.Collections.Generic;

namespace ChaptersResponse {
    [Serializable]
    public class Prices
    {
        public int restart;
        public int @default;
    }

    [Serializable]
    public class Locked
    {
        public bool price;
        public bool parent;
    }

    [Serializable]
    public class Item
    {
        public int id;
        /// <summary>
        /// Item repeats ChaptersGroupResponse.Chapter field for field, including the int? ids, yet
        /// the two are distinct types and cannot be assigned to each other.
        /// </summary>
        public int? chapter_parent_id;
        public int? chapter_group_id;
        public string title;
        public string slug;
        public string description;
        public string media;
        public object data;
        public int ordering;
        public int state;
        public object free_until_at;
        public object opened_at;
        public object closed_at;
        public string created_at;
        public string updated_at;
        public Prices prices;
        public bool can_continue;
        public bool can_restart;
        public bool completed;
        public bool failed;
        public bool show_history;
        public bool show_options;
        public Locked locked;
    }

    [Serializable]
    public class Payload
    {
        public int counters;
        public List<Item> items;
    }

    [Serializable]
    public class RootObject : poco.BaseRootObject
    {
        public Payload payload;
    }
}
