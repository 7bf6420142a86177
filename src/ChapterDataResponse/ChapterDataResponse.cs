/*
 * Describes one step of chapter play as a response: a Plan holding ordered elements, with events
 * and functions given as string lists, plus the place and the end-of-chapter events. Each Element
 * can carry eleven TextItem slots and five InputLabel slots, and Element.DebugLog turns an element
 * into one log line. The two InputParams classes sit outside the RootObject tree, and no field in
 * it refers to them.
 */
using System;
using System.Collections.Generic;

namespace ChapterDataResponse {
    [Serializable]
    public class TextItem
    {
        public string text;
        public int value;
    }

    /// <summary>
    /// The slots are separate fields, not an array, so code that walks them in order has to name
    /// each one, as DebugLog does.
    /// </summary>
    [Serializable]
    public class Texts
    {
        public TextItem a1;
        public TextItem a2;
        public TextItem a3;
        public TextItem a4;
        public TextItem a5;
        public TextItem a6;
        public TextItem a7;
        public TextItem a8;
        public TextItem a9;
        public TextItem a10;
        public TextItem a0;
    }

    [Serializable]
    public class Media
    {
        public string image;
        public string token;
        public string thumb;
    }

    [Serializable]
    public class InputLabel
    {
        public string label;
        public string placeholder;
        public int index;
    }

    [Serializable]
    public class Inputs
    {
        public InputLabel a1;
        public InputLabel a2;
        public InputLabel a3;
        public InputLabel a4;
        public InputLabel a5;
    }

    [Serializable]
    public class Animation
    {
        public string name;
    }

    [Serializable]
    public class Element
    {
        public string name;
        public string face;
        public int npc_id;
        public Texts texts;
        public bool zoom;
        public string gender;
        public Animation animation;
        public Media media;
        public bool speaker;
        public string type;
        public string thumb;
        public string name_alias;
        public Inputs inputs;
        
        /// <summary>
        /// Builds one space-separated line from the element's name and type, then each non-null
        /// text from a1 through a10 in that order; a0 is not part of it. texts itself is read
        /// without a check, so it must be non-null. Example: name "guide", type "text", and only a2
        /// set to "Hi" gives "el.name=guide el.type = text a2.text=Hi ".
        /// </summary>
        public string DebugLog(){
            string str = "el.name=" + name + " ";
            str = str + "el.type = " + type + " ";
            // A slot is skipped when either the slot or its text is null, so an empty slot leaves
            // no label in the line.
            if(texts.a1 != null && texts.a1.text != null){
                str = str + "a1.text=" + texts.a1.text + " ";
            }
            if(texts.a2 != null && texts.a2.text != null) {
                str = str + "a2.text=" + texts.a2.text + " ";
            }
            if(texts.a3 != null && texts.a3.text != null) {
                str = str + "a3.text=" + texts.a3.text + " ";
            }
            if(texts.a4 != null && texts.a4.text != null) {
                str = str + "a4.text=" + texts.a4.text + " ";
            }
            if(texts.a5 != null && texts.a5.text != null) {
                str = str + "a5.text=" + texts.a5.text + " ";
            }
            if(texts.a6 != null && texts.a6.text != null) {
                str = str + "a6.text=" + texts.a6.text + " ";
            }
            if(texts.a7 != null && texts.a7.text != null) {
                str = str + "a7.text=" + texts.a7.text + " ";
            }
            if(texts.a8 != null && texts.a8.text != null) {
                str = str + "a8.text=" + texts.a8.text + " ";
            }
            if(texts.a9 != null && texts.a9.text != null) {
                str = str + "a9.text=" + texts.a9.text + " ";
            }
            if(texts.a10 != null && texts.a10.text != null) {
                // This last slot adds no trailing space, unlike the ones before it.
                str = str + "a10.text=" + texts.a10.text;
            }
            return str;
        }
        
    }

    [Serializable]
    public class PlanEvent
    {
        public string file;
        public string name;
        public string type;
        public List<string> parameters;
    }

    [Serializable]
    public class Function
    {
        /// <summary>
        /// method names a call target as a string, and its arguments are strings in parameters;
        /// this type neither resolves it nor runs it.
        /// </summary>
        public string method;
        public List<string> parameters;
    }

    [Serializable]
    public class Plan
    {
        public string id;
        public List<string> modes;
        /// <summary>
        /// elements is a List, so the order the response gives is kept.
        /// </summary>
        public List<Element> elements;
        public List<string> filters;
        public List<PlanEvent> events;
        public bool first;
        public List<Function> functions;
        public int npc_id;
    }

    [Serializable]
    public class Place
    {
        public int id;
        public string token;
        public string image;
    }

    [Serializable]
    public class Urls
    {
        public string android;
        public string ios;
        public string web;
    }

    [Serializable]
    public class Promote
    {
        public string game;
        public string icon;
        public Urls urls;
    }

    [Serializable]
    public class Prices
    {
        public int restart;
        /// <summary>
        /// The @ prefix lets the C# keyword default serve as a field name, so the field is still
        /// named default.
        /// </summary>
        public int @default;
    }

    [Serializable]
    public class Locked
    {
        public bool price;
        public bool parent;
    }

    [Serializable]
    public class NextChapter
    {
        public int id;
        /// <summary>
        /// Here chapter_parent_id is a plain int and chapter_group_id is an object, while the
        /// chapter types in ChaptersGroupResponse and ChaptersResponse use int? for both.
        /// </summary>
        public int chapter_parent_id;
        public object chapter_group_id;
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
        /// <summary>
        /// Prices and Locked repeat the shapes of the classes with the same names in the other
        /// response namespaces, but they are distinct types, so values must be copied across field
        /// by field.
        /// </summary>
        public Prices prices;
        public bool can_continue;
        public bool can_restart;
        public bool completed;
        /// <summary>
        /// unlocked appears here but in neither of the other chapter types.
        /// </summary>
        public bool unlocked;
        public bool failed;
        public bool show_history;
        public bool show_options;
        public Locked locked;
    }

    [Serializable]
    public class Chapter
    {
        /// <summary>
        /// next holds the following chapter's full record, and state is a separate string beside
        /// it.
        /// </summary>
        public NextChapter next;
        public string state;
    }

    [Serializable]
    public class Events
    {
        public Promote promote;
        public string bank;
        public Chapter chapter;
    }

    [Serializable]
    public class Payload
    {
        public Plan plan;
        public Place place;
        public Events events;
    }

    [Serializable]
    public class RootObject : poco.BaseRootObject
    {
        public Payload payload;
    }
    
    public class InputParamsSelectedAnswer{
        public string[] answers;
        
        public string serialize(){
            return string.Empty;
        }
    }
    
    [Serializable]
    public class InputParamsAnswer{
        public int value;
        public string api;
    }
}
