using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// One part of a user's profile, kept as JSON text (ProfileString) or as an object
    /// (JsonProfile, by default the parsed text). By default it lives in the backend storage under
    /// its selector; a game's section can keep it anywhere by overriding the *Implementation
    /// methods. Save writes only when the text changed since it was loaded or last saved.
    /// </summary>
    public class ProfileSection
    {
        /// <summary>A field named in IncludeFields: loaded with the section; ReadOnly fields are never written.</summary>
        public class IncludeField
        {
            public IncludeField(string fieldName, bool readOnly = false)
            {
                FieldName = fieldName;
                ReadOnly = readOnly;
            }

            public string FieldName { get; }

            public bool ReadOnly { get; }
        }

        JObject jsonProfile;
        readonly SharedTask<bool> loading = new SharedTask<bool>(true);

        public ProfileSection(Profile profile, string key)
        {
            Profile = profile;
            Key = key;
        }

        public Profile Profile { get; }

        /// <summary>Name of the section in its profile.</summary>
        public string Key { get; }

        /// <summary>Path of the section in the stored profile; empty for the whole profile.</summary>
        public virtual string Selector => Key;

        /// <summary>The fields loaded with the section (all when empty).</summary>
        public List<IncludeField> IncludeFields { get; } = new List<IncludeField>();

        public bool IsLoaded { get; protected set; }

        /// <summary>The text as it was last loaded or saved.</summary>
        protected string SavedProfileString { get; set; }

        public bool IsModified => ProfileString != SavedProfileString;

        /// <summary>The storage entity tag of the loaded text, sent back on saves that ask for it.</summary>
        public EntityTagHeaderValue ETag { get; protected set; }

        protected virtual string ProfileString
        {
            get => JsonProfile?.ToCompactString();
            set => JsonProfile = ParseObject(value);
        }

        public virtual JObject JsonProfile
        {
            get => jsonProfile;
            protected set => jsonProfile = value;
        }

        /// <summary>
        /// Loads the section once; later calls return at once.
        /// </summary>
        public Task EnsureLoaded(CancellationToken ct) => loading.RunTask(async () =>
        {
            if (!IsLoaded)
            {
                await Load(ct);
            }
            return true;
        });

        public Task Load(CancellationToken ct, string scope = "storage_ro") => LoadImplementation(scope, ct);

        public Task Save(CancellationToken ct, StorageApi.Operation operation = StorageApi.Operation.Set, bool useEtag = false)
            => SaveImplementation(operation, useEtag, ct);

        public Task Delete(CancellationToken ct, string scope = "storage") => DeleteImplementation(ct, scope);

        protected virtual async Task LoadImplementation(string scope, CancellationToken ct,
            [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            using (var request = StorageApi.GetProfileFieldRequest(Profile.Session, Profile.Credential, scope, Selector))
            {
                if (IncludeFields.Count > 0)
                {
                    request.Parameters["include_fields"] = string.Join(",", IncludeFields.Select(f => f.FieldName));
                }
                var response = await Profile.Session.Federation.SendRequest(request, ct, file, member, line);
                SetProfile(await response.Content.ReadAsStringAsync(), response.Headers.ETag);
            }
            SavedProfileString = ProfileString;
            IsLoaded = true;
        }

        /// <summary>
        /// Writes the section's text, or with Update only its writable IncludeFields; with useEtag
        /// the write fails (412) when the stored profile changed since it was loaded.
        /// </summary>
        protected virtual async Task SaveImplementation(StorageApi.Operation operation, bool useEtag, CancellationToken ct,
            [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            if (!IsModified)
            {
                return;
            }
            string profile = ProfileString;
            if (operation == StorageApi.Operation.Update && IncludeFields.Count > 0)
            {
                var json = new JObject();
                foreach (var field in IncludeFields.Where(x => !x.ReadOnly))
                {
                    json[field.FieldName] = JsonProfile?[field.FieldName]?.DeepClone();
                }
                profile = json.ToCompactString();
            }
            using (var request = StorageApi.SetProfileRequest(Profile.Session, Profile.Credential, "storage", profile, Selector, null, operation, useEtag ? ETag : null, false))
            {
                var response = await Profile.Session.Federation.SendRequest(request, ct, file, member, line);
                ETag = response.Headers.ETag ?? ETag;
            }
            SavedProfileString = ProfileString;
        }

        protected virtual async Task DeleteImplementation(CancellationToken ct, string scope,
            [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            using (var request = StorageApi.SetProfileRequest(Profile.Session, Profile.Credential, scope, null, Selector, null, StorageApi.Operation.Replace, null, false))
            {
                await Profile.Session.Federation.SendRequest(request, ct, file, member, line);
            }
            ProfileString = "{}";
            SavedProfileString = ProfileString;
        }

        /// <summary>
        /// Starts a new, empty section and saves it.
        /// </summary>
        protected async Task CreateProfile(CancellationToken ct)
        {
            ProfileString = "{}";
            SavedProfileString = null;
            await SaveImplementation(StorageApi.Operation.Replace, false, ct);
        }

        /// <summary>
        /// Takes text read from where the section is kept, with its entity tag.
        /// </summary>
        protected void SetProfile(string profile, EntityTagHeaderValue etag)
        {
            ProfileString = profile;
            ETag = etag;
        }

        static JObject ParseObject(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return new JObject();
            }
            return JToken.Parse(text) as JObject ?? new JObject();
        }
    }

    /// <summary>
    /// The profile's top-level fields that the engine reads: language, clan and the clan join
    /// request waiting for approval.
    /// </summary>
    public class StandardProfile : ProfileSection
    {
        /// <summary>A request to join a clan that waits for an owner.</summary>
        public class RequestedClan
        {
            public RequestedClan(string id, string requestId, DateTime? created = null)
            {
                Id = id;
                RequestId = requestId;
                Created = created ?? DateTime.UtcNow;
            }

            public string Id { get; }

            public string RequestId { get; }

            /// <summary>When the request was made (UTC).</summary>
            public DateTime Created { get; }
        }

        public StandardProfile(Profile profile, string key) : base(profile, key)
        {
        }

        /// <summary>The whole stored profile.</summary>
        public override string Selector => "";

        public string Language
        {
            get => (string)JsonProfile?["language"];
            set => Set("language", value);
        }

        /// <summary>Id of the user's clan, null without clan.</summary>
        public string Clan
        {
            get => (string)JsonProfile?["clan"];
            set => Set("clan", value);
        }

        public RequestedClan PendingClan
        {
            get
            {
                var pending = JsonProfile?["pending_clan"] as JObject;
                return pending != null ? new RequestedClan((string)pending["id"], (string)pending["request_id"], (DateTime?)pending["created"]) : null;
            }
            set => Set("pending_clan", value != null ? new JObject { ["id"] = value.Id, ["request_id"] = value.RequestId, ["created"] = value.Created } : null);
        }

        void Set(string field, JToken value)
        {
            if (JsonProfile == null)
            {
                JsonProfile = new JObject();
            }
            JsonProfile[field] = value ?? JValue.CreateNull();
        }
    }
}
