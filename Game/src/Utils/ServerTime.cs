/*
 * Gives the current time as seen by the server: the local UTC clock when running as a server,
 * otherwise the connection's server time. It falls back to local UTC when any link in the chain is
 * missing.
 */
using System;
using Ixtarex.Engine;

namespace Game.Utils
{
    public class ServerTime
    {
        /// <summary>
        /// Tick zero in UTC, the same instant as DateTime.MinValue, not the Unix epoch.
        /// </summary>
        public static readonly DateTime Epoch = new DateTime(0, DateTimeKind.Utc);
        public static DateTime Now => GetServerTime();

        public static DateTime GetServerTime()
        {
            // A null World counts as not being a server, and the null-conditional chain below then
            // falls back to DateTime.UtcNow.
            if( GameDll.World?.IsServer is true )
            {
                return DateTime.UtcNow;
            }
            else
            {
                return GameDll.World?.GetClient()?.CurrentClientLink?.Connection?.ServerTime ?? DateTime.UtcNow;
            }
        }
    }
}
