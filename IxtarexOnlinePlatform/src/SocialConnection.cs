/*
 * Models one social connection as Newtonsoft.Json reads it from the JSON array that
 * SocialService.ListConnections receives, with each field bound by its JsonProperty name.
 * Deserialization writes through the private setters, so the FedId setter normalizes the id as it
 * arrives. The Facebook avatar URLs and the origin network are derived lazily from Credential and
 * Credentials on first read and cached in private fields. They therefore reflect the credentials
 * present at the first read that finds a match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixtarex.Util;
using Newtonsoft.Json;

namespace Ixtarex.OnlinePlatform
{
    public class SocialConnection
    {
        private string mFedId;

        /// <summary>
        /// Cache for FacebookAvatarUrl; it stays null until a facebook entry is found in
        /// Credentials.
        /// </summary>
        private string facebookAvatarUrl;

        [JsonProperty(PropertyName = "credential")]
        public Credential Credential { get; private set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; private set; }

        [JsonProperty(PropertyName = "avatar")]
        public string Avatar { get; private set; }

        [JsonProperty(PropertyName = "online")]
        public bool Online { get; private set; }

        [JsonProperty(PropertyName = "status_line")]
        public string StatusLine { get; private set; }

        /// <summary>
        /// A null or absent JSON value is skipped rather than written, so the -1 initializer stays
        /// and -1 marks that the service gave no value.
        /// </summary>
        [JsonProperty(PropertyName = "seconds_since_last_status_change", NullValueHandling = NullValueHandling.Ignore)]
        public int SecondsSinceLastStatusChange { get; private set; } = -1;

        [JsonProperty(PropertyName = "game")]
        public string GameProductId { get; private set; }

        [JsonProperty(PropertyName = "credentials")]
        public List<Credential> Credentials { get; private set; }

        [JsonProperty(PropertyName = "fed_id")]
        public string FedId 
        { 
            get 
            {
                return mFedId;
            }
            private set
            {
                mFedId = value;
                // Prefixes bare ids: "123" becomes "fed_id:123", while "fed_id:123" is kept as is
                // and null stays null, so the prefix is never added twice.
                if (mFedId != null)
                {
                    if (!mFedId.StartsWith("fed_id:"))
                    {
                        mFedId = string.Format("fed_id:{0}", mFedId);
                    }
                }
            }
        }

        /// <summary>
        /// Not read from JSON; left for callers to set.
        /// </summary>
        [JsonIgnore]
        public string CurrentAvatarPath { get; set; }

        public string FacebookAvatarUrl
        {
            get
            {
                if (facebookAvatarUrl != null)
                {
                    return facebookAvatarUrl;
                }

                // The cast to Credential? makes FirstOrDefault return null when no facebook entry
                // exists, instead of a default Credential value. Only the Credentials list is
                // searched here, not the primary Credential.
                Credential? credential = Credentials.Where(x => x.CredentialType == CredentialType.facebook).Select(x => (Credential?)x).FirstOrDefault();

                if (credential != null)
                {
                    facebookAvatarUrl = String.Format("http://graph.facebook.com/{0}/picture", credential.Value.Username);
                }

                return facebookAvatarUrl;
            }
        }

        /// <summary>
        /// Each size variant appends a type query to the cached base URL, and passes null through
        /// when no facebook entry exists.
        /// </summary>
        public string FacebookAvatarUrlSmall50x50
        {
            get
            {
                if (FacebookAvatarUrl == null)
                {
                    return null;
                }
                else
                {
                    return FacebookAvatarUrl + "?type=small";
                }
            }
        }

        public string FacebookAvatarUrlNormal100x100
        {
            get
            {
                if (FacebookAvatarUrl == null)
                {
                    return null;
                }
                else
                {
                    return FacebookAvatarUrl + "?type=normal";
                }
            }
        }

        public string FacebookAvatarUrlLarge200x200
        {
            get
            {
                if (FacebookAvatarUrl == null)
                {
                    return null;
                }
                else
                {
                    return FacebookAvatarUrl + "?type=large";
                }
            }
        }

        public string FacebookAvatarLocalFileName
        {
            get
            {
                if (From != CredentialType.facebook)
                {
                    return null;
                }
                else
                {
                    // From is facebook only when the primary credential or a listed one has that
                    // type, so one of them is found here.
                    Credential facebookCredential = Credential.CredentialType == CredentialType.facebook
                        ? Credential
                        : Credentials.First(x => x.CredentialType == CredentialType.facebook);
                    // Uses Credential's conversion to string for the base of the name.
                    string fileName = (string)facebookCredential;

                    // Characters that Path.GetInvalidFileNameChars reports are swapped for '_', so
                    // a credential string "a/b" ends as "avatar_a_b.jpg".
                    fileName = fileName.Replace(Path.GetInvalidFileNameChars(), '_');

                    fileName = String.Format("avatar_{0}.jpg", fileName);

                    return fileName;
                }
            }
        }

        /// <summary>
        /// Cached origin network; the getter treats unknown as not yet computed.
        /// </summary>
        CredentialType from;
        public CredentialType From
        {
            get
            {
                if (from != CredentialType.unknown)
                {
                    return from;
                }

                // The primary credential wins when it is SNS; otherwise the first SNS entry in
                // Credentials is taken. If none is SNS, from is left as it was, so an unknown
                // value is scanned again on the next read.
                if (Credential.IsSns)
                {
                    from = Credential.CredentialType;

                }
                else
                {
                    foreach (var credential in Credentials)
                    {
                        if (credential.IsSns)
                        {
                            from = credential.CredentialType;
                            break;
                        }
                    }
                }

                return from;
            }
        }

        /// <summary>
        /// Internal, so code outside this assembly cannot create instances with new.
        /// </summary>
        internal SocialConnection()
        {

        }

    }
}
