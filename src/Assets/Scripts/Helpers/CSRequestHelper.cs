using Proyecto26;

namespace Assets.Scripts.Helpers
{
    /// <summary>
    /// A game server request, sent through ClientServerManager.
    /// </summary>
    public class CSRequestHelper : RequestHelper
    {
    }
}
