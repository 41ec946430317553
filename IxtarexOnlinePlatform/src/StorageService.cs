/*
 * Reads and writes user profile storage and raw data on the server, defaulting to Credential.Me
 * and to scope "storage_ro" for reads or "storage" for writes. Profile objects are cached per
 * credential in profiles and created on first request. Every profile field write funnels into one
 * SetProfileField overload, which sends the request and then mirrors the change into the cached
 * "standard" section when it is loaded. Deletions are writes of null. Raw data can be stored
 * base64-encoded and read back through the matching decode method.
 */
using Ixtarex.Logs;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System;

namespace Ixtarex.OnlinePlatform
{
    public class StorageService : Service
    {
        /// <summary>
        /// Keyed by Credential value equality; nothing in this class removes entries, so each
        /// Profile lives as long as the service.
        /// </summary>
        Dictionary<Credential, Profile> profiles = new Dictionary<Credential, Profile>();

        public Profile GetProfile() 
        {
            return GetProfile(Credential.Me);
        }

        public Profile GetProfile(Credential credential) 
        {
            // Creates the Profile on first request, so repeated calls with an equal credential
            // return the same instance.
            if (profiles.ContainsKey(credential) == false)
            {
                profiles[credential] = new Profile(Session, credential);
            }
            return profiles[credential];
        }

        /// <summary>
        /// Get the profile field with selector, including both ro and rw.
        /// </summary>
        /// <param name="selector">JsonSelector</param>
        /// <returns>Json String of that selector</returns>
        public async Task<string> GetProfileField(string selector, CancellationToken ct)
        {
            return await GetProfileField(selector, "storage_ro", Credential.Me, ct);
        }

        //scope: = "storage_ro" or "storage" 
        public async Task<string> GetProfileField(string selector, string scope, Credential credential, CancellationToken ct)
        {
            using (var request = StorageApi.GetProfileFieldRequest(Session, credential, scope, selector))
            {
                // The body is returned as text, not parsed.
                var response = await Federation.SendRequest(request, ct);
                return await response.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// Get the profile fields in a batch from users identified with credentials.
        /// Including both ro and rw.
        /// </summary>
        /// <returns>Json String of the profiles</returns>
        public async Task<string> GetBatchProfiles(string credentials, string include_fields, CancellationToken ct)
        {
            using (var request = StorageApi.GetBatchProfiles(Session, credentials, include_fields))
            {
                var response = await Federation.SendRequest(request, ct);
                return await response.Content.ReadAsStringAsync();
            }
        }

        public async Task SetProfileField(string selector, string value, CancellationToken ct)
        {
            await SetProfileField(selector, value, "storage", Credential.Me, ct);
        }

        public async Task SetProfileField(string selector, string value, string scope, Credential credential, CancellationToken ct)
        {
            // Passes a null visibility, then the next overload adds Operation.Set, so all writes
            // end in the last overload.
            await SetProfileField(selector, value, scope, credential, null, ct);
        }

        //scope: = "storage_ro" or "storage" 
        public async Task SetProfileField(string selector, string value, string scope, Credential credential, StorageApi.Visibility? visibility, CancellationToken ct)
        {
            await SetProfileField(selector, value, scope, credential, visibility, StorageApi.Operation.Set, ct);
        }

        public async Task SetProfileField(string selector, string value, string scope, Credential credential, StorageApi.Visibility? visibility, StorageApi.Operation operation, CancellationToken ct)
        {
            // The server write runs first; the local mirror below is touched only after it returns
            // without throwing.
            using (var request = StorageApi.SetProfileRequest(Session, credential, scope, value, selector, visibility, operation, null, false))
            {
                await Federation.SendRequest(request, ct);

                // Wenn profiles is loaded ... make change including local profile.
                if (profiles.ContainsKey(credential))
                {
                    // Only the "standard" section is mirrored, and only when its data is loaded.
                    StandardProfile profileStandard = profiles[credential].GetProfileSection<StandardProfile>("standard");

                    if (profileStandard != null && profileStandard.IsLoaded)
                    {
                        // selector is a JSON path evaluated by SelectToken against the loaded
                        // JSON.
                        var jsonField = profileStandard.JsonProfile.SelectToken(selector);

                        if (jsonField != null)
                        {
                            // value must be JSON text because it is parsed: "\"Bob\"" stores the
                            // string Bob and "5" the number 5, while plain Bob fails to parse and
                            // throws after the server write has already gone through. A null value
                            // stores JSON null in place rather than removing the key.
                            if (value != null)
                                jsonField.Replace(JToken.Parse(value));
                            else
                                jsonField.Replace(JValue.CreateNull());
                        }
                        else
                        {
                            //String starting from a json first element, such as "vip", so set it to local profile
                            if (!selector.Contains("."))
                            {
                                profileStandard.JsonProfile[selector] = value != null ? JToken.Parse(value) : JValue.CreateNull();
                            }
                            //String starting from underling element, such as "inventory.10010", not updating local profile.
                        }
                    }
                }
            }
        }

        public async Task DeleteProfileField(string selector, CancellationToken ct)
        {
            // Deleting is a write that passes a null value, so a mirrored field becomes JSON null
            // instead of disappearing.
            await SetProfileField(selector, null, ct);
        }

        public async Task DeleteProfileField(string selector, string scope, CancellationToken ct)
        {
            await DeleteProfileField(selector, scope, Credential.Me, ct);
        }

        public async Task DeleteProfileField(string selector, string scope, Credential credential, CancellationToken ct)
        {
            await SetProfileField(selector, null, scope, credential, ct);
        }

        public async Task DeleteProfile(CancellationToken ct)
        {
            await DeleteProfile("storage", ct);
        }

        public async Task DeleteProfile(string scope, CancellationToken ct)
        {
            await DeleteProfile(scope, Credential.Me, ct);
        }

        public async Task DeleteProfile(string scope, Credential credential, CancellationToken ct)
        {
            // Deletes the whole profile on the server for that scope; the cached Profile in
            // profiles is left as it was.
            using (var request = StorageApi.PostDeleteProfileRequest(Session, credential, scope))
            {
                await Federation.SendRequest(request, ct);
            }
        }

        public async Task<byte[]> GetData(string key, string scope, Credential credential, CancellationToken ct)
        {
            using (var request = StorageApi.GetDataRequest(Session, credential, scope, key))
            {
                var response = await Federation.SendRequest(request, ct);
                // Returns the body bytes unchanged, with no base64 decoding.
                return await response.Content.ReadAsByteArrayAsync();
            }
        }

        public async Task<byte[]> GetDataAndDecodeFromBase64String(string key, string scope, Credential credential, CancellationToken ct)
        {
            using (var request = StorageApi.GetDataRequest(Session, credential, scope, key))
            {
                var response = await Federation.SendRequest(request, ct);
                var content = await response.Content.ReadAsByteArrayAsync();
                // The body is treated as UTF-8 base64 text: a stored "AQID" decodes to the bytes
                // 1, 2, 3, and a body that is not valid base64 throws FormatException.
                return Convert.FromBase64String(Encoding.UTF8.GetString(content));
            }
        }

        public async Task PutDataAndEncodeToBase64String(string key, byte[] data, string scope, Credential credential, CancellationToken ct)
        {
            // Encodes before sending so GetDataAndDecodeFromBase64String can read the data back:
            // the bytes 1, 2, 3 are stored as "AQID".
            var base64 = Convert.ToBase64String(data);
            using (var request = StorageApi.PutDataRequest(Session, credential, scope, key, base64))
            {
                await Federation.SendRequest(request, ct);
            }
        }

        /// <summary>
        /// Search users by a profile field that has leaf and indexed=true.
        /// For example Profile.StandardName.Name
        /// </summary>
        /// <param name="name">User name to search</param>
        /// <param name="limit">Max amount of result</param>
        /// <param name="include_fields">Additional fields to include, common scenarios is: "country,language". Use * to indicate all visible fields.
        /// Do not use White Space in string</param>
        public async Task<string> GetMatches(string name, int limit, string include_fields, CancellationToken ct)
        {
            using (var request = StorageApi.GetMatchesRequest(Session, name, limit, include_fields))
            {
                var response = await Federation.SendRequest(request, ct);
                return await response.Content.ReadAsStringAsync();
            }
        }

        public async Task SetVisibilityObject(string selector, StorageApi.Visibility? visibility, CancellationToken ct)
        {
            // A null visibility sends nothing, and the method completes without error.
            if (visibility != null)
            {
                using (var request = StorageApi.SetVisibilityObject(Session, selector, (StorageApi.Visibility)visibility))
                {
                    await Federation.SendRequest(request, ct);
                }
            }
        }

        public async Task<string> GetVisibilityObject(CancellationToken ct)
        {
            using (var request = StorageApi.GetVisibilityObject(Session))
            {
                var response = await Federation.SendRequest(request, ct);
                return await response.Content.ReadAsStringAsync();
            }
        }
    }
}
