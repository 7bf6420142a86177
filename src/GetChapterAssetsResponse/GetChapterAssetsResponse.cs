/*
 * Serializable chapter asset data: the root payload lists Npc and Place entries, and each Place
 * pairs an integer id with a list of Item2.
 */
using System.Collections.Generic;
using Assets.Scripts.Api;
using Assets.Scripts;
using System;

namespace GetChapterAssetsResponse {
    [Serializable]
    public class Place
    {
        public int id;
        public List<Item2> items;
    }

    [Serializable]
    public class Payload
    {
        public List<Npc> npcs;
        public List<Place> places;
    }
    [Serializable]
    public class RootObject : poco.BaseRootObject
    {
		public Payload payload;
    }
}
