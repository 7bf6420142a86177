/*
 * Serializable root object whose payload carries only a message string.
 */
using Assets.Scripts.Api;
using Assets.Scripts;
using System;

namespace PostContact {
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
