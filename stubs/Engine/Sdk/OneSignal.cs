// Stand-in for the OneSignal SDK: records and prints the tags sent.
public static class OneSignal
{
    public static void SendTag(string key, string value) => UnityEngine.Debug.Log("OneSignal SendTag " + key + "=" + value);
}
