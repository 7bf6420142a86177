using System;

namespace Assets.Scripts
{
    /// <summary>
    /// A character of a chapter, as GetChapterAssetsResponse lists it: its picture is downloaded
    /// before the chapter starts.
    /// </summary>
    [Serializable]
    public class Npc
    {
        public int id;
        public string name;
        public string gender;
        public string token;
        public string image;
    }
}
