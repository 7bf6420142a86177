/*
 * Models chapters arranged in groups. Payload holds one Chapter on its own, a list of groups (each
 * with an id, a name and its chapters) and a promote block with an asset and store links. All
 * types are plain field holders under poco.BaseRootObject.
 */
using System;
using System.Collections.Generic;

namespace ChaptersGroupResponse {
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
    public class Chapter
    {
        public int id;
        /// <summary>
        /// The parent and group ids are int?, so a chapter with no parent or group can hold null
        /// instead of 0.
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
    public class Promote
    {
        public string type;
        public Item item;
    }

    /// <summary>
    /// Items is a single group, not a list: Payload.items is the list of groups, and each group's
    /// own items field holds that group's chapters.
    /// </summary>
    [Serializable]
    public class Items
    {
        /// <summary>
        /// groupId is a string while Chapter.chapter_group_id is int?, so matching the two needs a
        /// conversion.
        /// </summary>
        public string groupId;
        public string groupName;
        public List<Chapter> items;
    }

    [Serializable]
    public class Payload
    {
        /// <summary>
        /// chapter is a single record of the same Chapter type used inside the groups.
        /// </summary>
        public Chapter chapter;
        public List<Items> items;
        public Promote promote;
    }

    [Serializable]
    public class RootObject : poco.BaseRootObject
    {
        public Payload payload;
    }
}
