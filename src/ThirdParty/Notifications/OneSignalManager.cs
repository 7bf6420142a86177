/*
 * A lazily created singleton whose only call passes a key and a value as a tag straight to
 * OneSignal.SendTag.
 */
namespace ThirdParty.Notifications
{
    public class OneSignalManager
    {
        private static OneSignalManager _instance;
        public static OneSignalManager SharedInstance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new OneSignalManager();
                }
                return _instance;
            }
        }

        public void AddTag(string key, string value)
        {
            OneSignal.SendTag(key, value);
        }
    }
}
