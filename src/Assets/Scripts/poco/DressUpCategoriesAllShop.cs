using System;
using System.Collections.Generic;

namespace Assets.Scripts.poco.DressUpCategoriesAllShop
{
    /// <summary>
    /// key is unique across bodies and clothes (e.g. BODIES_BODY); name is a localization key.
    /// </summary>
    [Serializable]
    public class Category
    {
        public int id;
        public string key;
        public string name;
        public string icon;
    }

    [Serializable]
    public class Payload
    {
        public List<Category> bodies;
        public List<Category> clothes;
    }

    [Serializable]
    public class RootObject : global::poco.BaseRootObject
    {
        public Payload payload;
    }
}
