using System;

namespace DailyRewardResponse
{
    namespace Timer
    {
        [Serializable]
        public class Payload
        {
            /// <summary>
            /// Seconds until the daily chest opens; zero or less means it is open now.
            /// </summary>
            public int timer;
        }

        [Serializable]
        public class RootObject : poco.BaseRootObject
        {
            public Payload payload;
        }
    }
}
