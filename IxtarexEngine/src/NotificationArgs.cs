/*
 * Plain data for one notification: a delay, then type, message, action, badge number, sound name
 * and user data.
 */
using System;

namespace Ixtarex.Engine
{
    public struct NotificationArgs
    {
        public TimeSpan Delay;
        public string Type;
        public string Message;
        public string Action;
        public int IconBadgeNumber;
        public string SoundName;
        public string UserData;
    }
}
