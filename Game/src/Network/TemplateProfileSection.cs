/*
 * A profile section that stores the player's state as a serialized template string in a local save
 * file instead of as JSON fields. FromGameObject exports a game object into ProfileString, and
 * ToGameObject parses that string back and applies its children and components. Load reads the
 * file into the string, creating a profile if the file is missing. Save writes the string, keeping
 * only the writable fields on Update, and delete saves "{}". The file name depends on whether the
 * session is a user session.
 */
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using Ixtarex.OnlinePlatform;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using System.IO;
using System.Text;
using System;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Linq;

namespace Game.Network
{
    public class TemplateProfileSection: ProfileSection
    {
        /// <summary>
        /// Passed to the base constructor as this section's key.
        /// </summary>
        public static string GameProfileKey = "_game";
        public static string DefaultTemplate = "Templates/Metagame/DefaultMetagamePlayer.tx";

        protected override string ProfileString { get; set; }

        /// <summary>
        /// JsonProfile always reads as null; the fields are read from ProfileString.
        /// </summary>
        public override JObject JsonProfile
        {
            get { return null; }
            protected set { throw new NotImplementedException("The profile is saved and loaded as a template and only the string is required by TObject"); }
        }

        public TemplateProfileSection(Profile profile) :
            base(profile, GameProfileKey)
        {
        }

        /// <summary>
        /// User sessions get a file name suffixed with their URL-encoded credential; all other
        /// sessions share one fixed name.
        /// </summary>
        private string FileName => Profile.Session is SessionForUser ? "doff." + Profile.Credential.ToUrlEncodedString() : "doff";

        public void FromGameObject(GameObject go)
        {
            var templateExported = TObject.FromObject(go);
            ProfileString = templateExported.ToString("J");
        }

        public void ToGameObject(GameObject go)
        {
            var context = new TemplateContext(true);

            // Exposes the target object's world to the template while it is applied.
            context["World"] = go.World;

            var template = GetTemplate();
            // When the profile is empty, GetTemplate returns null and the game object is left
            // unchanged.
            template?.ApplyTo(go, ApplyOptions.Children | ApplyOptions.Components, context);
        }

        public TObject GetTemplate()
        {
            // Empty or whitespace strings, "null" and "{}" all count as no profile; "{}" is what
            // delete writes.
            if (!string.IsNullOrWhiteSpace(ProfileString) && "null" != ProfileString && "{}" != ProfileString)
            {
                using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(ProfileString)))
                {
                    return TemplateReader.FromStream(ms, DefaultTemplate, null).ReadDefaultTemplate();
                }
            }

            return null;
        }

        protected override async Task LoadImplementation(string scope, CancellationToken ct, [CallerFilePath]string file = "", [CallerMemberName]string member = "", [CallerLineNumber]int line = 0)
        {
            try
            {
                // A missing file creates a new profile and returns early, but the finally block
                // still runs.
                if (!SaveStream.Exists(FileName))
                {
                    await CreateProfile(ct);
                    return;
                }

                var profile = SaveStream.ReadAllText(FileName);
                // Passes EntityTagHeaderValue.Any as the tag, since the local file carries no
                // version.
                SetProfile(profile, EntityTagHeaderValue.Any);
            }
            finally
            {
                // The finally block records the saved snapshot and marks the section loaded even
                // if reading throws.
                SavedProfileString = ProfileString;
                IsLoaded = true;
            }
        }

        protected override async Task SaveImplementation(StorageApi.Operation operation, bool useEtag, CancellationToken ct, [CallerFilePath]string file = "", [CallerMemberName]string member = "", [CallerLineNumber]int line = 0)
        {
            // Unmodified profiles are not written.
            if (!IsModified) 
            {
                return;
            };
            var profile = ProfileString;

            if (operation == StorageApi.Operation.Update)
            {
                var json = new JObject();
                // On Update, only fields not marked read-only are copied, so any other field is
                // left out of the written file. For example, if "a" is writable and "b" is
                // read-only, the saved JSON holds only "a". JObject.Parse throws if the string is
                // not JSON.
                var fields = IncludeFields.Where(x => !x.ReadOnly).Select(x => x.FieldName);
                var source = JObject.Parse(profile);

                foreach(var field in fields)
                {
                    json[field] = source[field];
                }

                profile = json.ToCompactString();
            }

            // The snapshot is updated before the file is opened and written.
            SavedProfileString = profile;
            using (var stream = SaveStream.OpenWrite(FileName))
            {
                stream.Write(profile);
            }

            // Nothing above is awaited; this await only completes the async method.
            await Task.CompletedTask;
        }

        protected override async Task DeleteImplementation(CancellationToken ct,
            string scope,
            [CallerFilePath]string file = "",
            [CallerMemberName]string member = "",
            [CallerLineNumber]int line = 0)
        {
            ProfileString = "{}";

            // Replace skips the field filtering, so the whole "{}" string is written, with no
            // entity tag.
            await SaveImplementation(StorageApi.Operation.Replace, false, ct);

            await Task.CompletedTask;
        }
    }
}
