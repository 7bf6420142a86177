/*
 * Serializable username data: the payload pairs a username with an integer price, and a separate
 * input class carries only the username to send.
 */
using Assets.Scripts.Api;
using Assets.Scripts;
using System;

namespace GetUserName {
    [Serializable]
    public class Payload
    {
        public string username;
        public int price;
    }
    [Serializable]
    public class RootObject : poco.BaseRootObject
    {
		public Payload payload;

    }
    [Serializable]
    public class WelsanoChangeUserNameInputParams
    {
        public string username;
    }
}
