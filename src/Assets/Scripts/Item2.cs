using System;

namespace Assets.Scripts
{
    /// <summary>
    /// One picture of a place in GetChapterAssetsResponse; token matches ChapterDataResponse.Place.token.
    /// </summary>
    [Serializable]
    public class Item2
    {
        public int id;
        public string token;
        public string image;
    }
}
