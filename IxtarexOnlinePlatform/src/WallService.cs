/*
 * Posts messages to walls and reads them through WallApi requests sent over the Session; ViewWall
 * logs failures under its own name and rethrows them.
 */
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Logs;
using Ixtarex.Collections;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Ixtarex.OnlinePlatform
{
    public class WallService : Service 
    {
        public async Task PostOnWall(CancellationToken ct, WallObjectType wallObjectType, string id, string message, string language, WallActivityType activityType, bool alertKairos = true)
        {
            using (var request = WallApi.PostOnWall(Session, wallObjectType, id, message, language, activityType, alertKairos))
            {
                await Session.Federation.SendRequest(request, ct);
            }
        }

        public async Task<List<Wall>> ViewWall(CancellationToken ct, WallObjectType wallObjectType, string id, WallSortType sortType = null, string language = null, int limit = 50)
        {
            List<Wall> value = new List<Wall>();
            using (var request = WallApi.ViewWall(Session, wallObjectType, id, sortType, language, limit))
            {

                try
                {
                    var response = await Session.ObjectRequest<List<Wall>>(request, ct);
                    value = response.Value;
                }
                catch (Exception ex)
                {
                    // GetCaller() is called from this method, so the message reads
                    // "WallService.ViewWall" for this class, and GetType() gives a subclass's name
                    // when one is used; the exception is rethrown, so callers still see it.
                    Log.ErrorWhen(true, string.Format("{0}.{1}", GetType().Name, GetCaller()), GetType().Name, ex);
                    throw;
                }
            }
            return value;
        }

        /// <summary>
        /// CallerMemberName makes the compiler fill in the calling member's name, so a call with no
        /// argument returns that name.
        /// </summary>
        public string GetCaller([CallerMemberName] string memberName = "")
        {
            return memberName;
        }
    }
}
