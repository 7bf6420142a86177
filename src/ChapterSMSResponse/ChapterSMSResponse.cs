/*
 * Models a list of items, each with a name, an ordered list of Text entries, media, a thumbnail
 * and speaker details, under poco.BaseRootObject.
 */
using System;
using System.Collections.Generic;

namespace ChapterSMSResponse {
    [Serializable]
    public class Text
    {
        public string text;
    }

    [Serializable]
    public class Media
    {
        public string image;
        public string token;
        public string thumb;
    }

    [Serializable]
    public class Item
    {
        public string name;
        /// <summary>
        /// texts is a list of objects with one text field each, unlike the fixed a0 to a10 slots in
        /// ChapterDataResponse.
        /// </summary>
        public List<Text> texts;
        public Media media;
        /// <summary>
        /// This thumb and media.thumb are separate fields.
        /// </summary>
        public string thumb;
        public string type;
        public int npc_id;
        public string gender;
    }

    [Serializable]
    public class Payload
    {
        public List<Item> items;
    }

    [Serializable]
    public class RootObject : poco.BaseRootObject
    {
        public Payload payload;
    }
}
