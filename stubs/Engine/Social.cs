// Stand-in for the engine's social API (UnityEngine.Social): no game services here, so the local user's
// sign-in answers not authenticated (on the next frame) and its id is empty.
using System;

namespace UnityEngine
{
    public static class Social
    {
        public static LocalUser localUser { get; } = new LocalUser();
    }

    public class LocalUser
    {
        public string id => string.Empty;
        public void Authenticate(Action<bool> callback) => EngineLoop.Post(() => callback(false));
    }
}
