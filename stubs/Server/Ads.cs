// Stand-in for the game server: the ad events the game sends (one an ad shown), recorded and printed.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    public partial class GameServer
    {
        /// <summary>The ad events received, as sent (userId, location, adType, adMediator).</summary>
        public readonly List<JObject> AdEvents = new();

        void AdRoutes()
        {
            On("POST", "ads/event", c =>
            {
                AdEvents.Add(c.Body);
                Console.WriteLine("Ad event " + c.Body.ToString(Formatting.None));
                return null;
            }, false);
        }
    }
}
