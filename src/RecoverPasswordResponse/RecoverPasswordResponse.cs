/*
 * Serializable root object whose payload holds a message, plus an input class that carries only an
 * email.
 */
using Assets.Scripts.Api;
using Assets.Scripts;
using System;

namespace RecoverPasswordResponse {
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

    [Serializable]
    public class InputParams
    {
        public string email;
    }
}
