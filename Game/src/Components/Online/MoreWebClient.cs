using System.Net;

namespace Game.Components.Online
{
    /// <summary>
    /// The web client of the online components.
    /// </summary>
    public class MoreWebClient : WebClient
    {
    }
}
