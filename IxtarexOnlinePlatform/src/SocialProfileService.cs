/*
 * Wraps social profile calls: reading a profile as a SocialProfile, updating name, language,
 * country or status line, and leaving every group a profile lists. Each call logs its arguments,
 * builds a request through SocialProfileApi and sends it over the Session. Failures in reading and
 * updating are logged and swallowed, so callers get null or a completed task rather than an
 * exception. LeaveAllGroups builds on the read and then calls ClanService once per group.
 */
using Ixtarex.Logs;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.OnlinePlatform
{
    public class SocialProfileService : Service 
    {
        public async Task<SocialProfile> GetSocialProfile(CancellationToken ct, Credential credential)
        {
            Log.Debug(String.Format("SocialProfileService.GetSocialProfile(credential:{0})", credential), nameof(SocialProfileService));

            using (var request = SocialProfileApi.GetSocialProfile(Session, credential))
            {
                try
                {
                    // A response whose token is not a JSON object yields null here; any exception,
                    // cancellation included, is logged and also ends in null.
                    var responseJson = (await Session.JsonRequest(request, ct)).Token as JObject;
                    return responseJson?.ToObject<SocialProfile>();
                }
                catch (Exception ex)
                {
                    Log.Error(String.Format("SocialProfileService.GetSocialProfile(credential:{0})", credential), nameof(SocialProfileService), null, ex);
                }
                return null;
            }
        }

        public async Task UpdateSocialProfile(CancellationToken ct, string name = null, string language = null, string country = null)
        {
            Log.Debug(String.Format("SocialProfileService.UpdateSocialProfile(name:{0}, language:{1}, country:{2})", name, language, country), nameof(SocialProfileService));

            using (var request = SocialProfileApi.UpdateSocialProfile(Session, name, language, country))
            {
                try
                {
                    // The response is not read; errors are logged below and not rethrown, so the
                    // task completes either way, as in UpdateStatusLine.
                    await Session.Federation.SendRequest(request, ct);
                }
                catch (Exception ex)
                {
                    Log.Error(String.Format("SocialProfileService.UpdateSocialProfile(name:{0}, language:{1}, country:{2})", name, language, country), nameof(SocialProfileService), null, ex);
                }
            }
        }

        public async Task UpdateStatusLine(CancellationToken ct, string statusLine = null)
        {
            Log.Debug(String.Format("SocialProfileService.UpdateStatusLine(statusLine:{0})", statusLine), nameof(SocialProfileService));

            using (var request = SocialProfileApi.UpdateStatusLine(Session, statusLine))
            {
                try
                {
                    await Session.Federation.SendRequest(request, ct);
                }
                catch (Exception ex)
                {
                    Log.Error(String.Format("SocialProfileService.UpdateStatusLine(statusLine:{0})", statusLine), nameof(SocialProfileService), null, ex);
                }
            }
        }

        public async Task LeaveAllGroups(CancellationToken ct, Credential credential)
        {
            // A failed or non-object read returns null, so nothing is left and no error reaches
            // the caller.
            SocialProfile socialProfile = await GetSocialProfile(ct, credential);

            if (socialProfile != null)
            {
                foreach (var group in socialProfile.Groups)
                {
                    // Groups are left one at a time in list order; an exception from LeaveClan is
                    // not caught here and stops the remaining leaves.
                    await Session.GetService<ClanService>().LeaveClan(group, ct);
                }
            }

        }
    }
}
