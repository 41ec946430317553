/*
 * Carries a user's credential, display name and group strings; Groups starts empty, and a JSON
 * null is skipped and leaves that empty list in place.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ixtarex.OnlinePlatform
{
    public class SocialProfile
    {
        [JsonProperty(PropertyName = "credential")]
        public Credential Credential { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "groups", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Groups { get; set; } = new List<string>();
    }
}
