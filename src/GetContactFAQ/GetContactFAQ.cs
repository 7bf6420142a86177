/*
 * Serializable FAQ data: the root payload holds a list of items, each with an id, name,
 * description and a show_button flag, while InputParams carries only a token.
 */
using System.Collections.Generic;
using Assets.Scripts.Api;
using Assets.Scripts;
using System;

namespace GetContactFAQ {
	[Serializable]
    public class Item
	{
		public int id;
		public string name;
		public string description;
		public bool show_button;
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
    [Serializable]
    public class InputParams
    {
        public string token;
    }
}
