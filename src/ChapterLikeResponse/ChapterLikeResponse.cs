/*
 * Wraps a single message string in the payload, on top of the poco.BaseRootObject fields.
 */
using System;

namespace ChapterLikeResponse {
    [Serializable]
    public class Payload
    {
        public string message;
    }

    [Serializable]
    public class RootObject : poco.BaseRootObject
    {
        public Payload payload;
    }
}
