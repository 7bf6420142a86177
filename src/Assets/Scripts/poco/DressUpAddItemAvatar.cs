using System;
using System.Collections.Generic;

namespace Assets.Scripts.poco.DressUpAddItemAvatar
{
    /// <summary>
    /// The outfit sent to the server: worn body item ids and worn cloth item ids, in layer order.
    /// </summary>
    [Serializable]
    public class QueryParams
    {
        public List<int> bodies;
        public List<int> dressup;
    }

    [Serializable]
    public class Payload
    {
        public List<int> bodies;
        public List<int> dressup;
    }

    [Serializable]
    public class RootObject : global::poco.BaseRootObject
    {
        public Payload payload;
    }
}
