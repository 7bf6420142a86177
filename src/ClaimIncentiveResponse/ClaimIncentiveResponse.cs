/*
 * Serializable root object, derived from poco.BaseRootObject, whose payload holds one integer
 * reward.
 */
using Assets.Scripts.Api;
using Assets.Scripts;
using System;

namespace ClaimIncentiveResponse {
    [Serializable]
    public class Payload
    {
        public int reward;
    }
    [Serializable]
    public class RootObject : poco.BaseRootObject
    {
		public Payload payload;
    }
}
