using Ixtarex.Util;
using Newtonsoft.Json;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// Represent a member of a clan
    /// </summary>
    public partial class ClanMember : ICustomProperties
    {
        #region Public

        /// <summary>
        /// Member's credential
        /// Receive from server as credential
        /// </summary>

        [JsonProperty(PropertyName = "credential")]
        public Credential Credential { get; private set; }


        /// <summary>
        /// Member's FedId
        /// Receive from server as fed_id
        /// </summary>
        public Credential FedId { get; private set; }

        /// <summary>
        /// The server may send fed_id with or without its "fed_id" prefix; the setter adds
        /// "fed_id:" when it is missing, so FedId always carries the prefix and can be compared
        /// with credentials.
        /// </summary>
        [JsonProperty(PropertyName = "fed_id")]
        private string fedID
        {
            get => FedId;
            // A null value becomes "fed_id:" and not null.
            set => FedId = (Credential)(value?.StartsWith("fed_id") == true ? value : $"fed_id:{value}");
        }

        /// <summary>Member name</summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>Status of the member</summary>
        [JsonProperty(PropertyName = "status_line")]
        public string StatusLine { get; private set; }

        /// <summary>ProductId game</summary>
        [JsonProperty(PropertyName = "game")]
        public string GameProductId { get; private set; }

        /// <summary>Url Avatar</summary>
        [JsonProperty(PropertyName = "avatar")]
        public string AvatarUrl { get; private set; }

        /// <summary>Online State</summary>
        [JsonProperty(PropertyName = "online")]
        public bool Online { get; set; }

        /// <summary>Score</summary>
        public int Score
        {
            // Score and Rank live in CustomProperties under underscore keys, the same keys clan
            // data uses for custom fields, and default to 0 and an empty string.
            get { return CustomProperties.Get("_score", 0); }
            set { CustomProperties.AddOrReplace("_score", value); }
        }

        /// <summary>Rank</summary>
        public string Rank
        {
            get { return CustomProperties.Get("_rank", ""); }
            set { CustomProperties.AddOrReplace("_rank", value); }
        }

        /// <summary>Custom Properties</summary>
        public CustomProperties CustomProperties { get; internal set; }

        /// <summary>Seconds since the last status</summary>
        [JsonProperty(PropertyName = "seconds_since_last_status_change", NullValueHandling = NullValueHandling.Ignore)]
        public int SecondsSinceLastStatusChange { get; private set; } = -1;

        #endregion

        /// <summary>
        /// CustomProperties is created here so Score and Rank work before any data arrives.
        /// </summary>
        internal ClanMember() : base()
        {
            CustomProperties = new CustomProperties();
        }

        /// <summary>
        /// Copy the other member
        /// </summary>
        /// <param name="other">The member to copy from</param>
        public void MergeClanMember(ClanMember other)
        {
            Credential = other.Credential;
            FedId = other.FedId;
            Name = other.Name;
            SecondsSinceLastStatusChange = other.SecondsSinceLastStatusChange;
            StatusLine = other.StatusLine;
            GameProductId = other.GameProductId;
            AvatarUrl = other.AvatarUrl;
            Online = other.Online;
            // Custom properties are merged and not replaced, so keys found only on this member
            // stay.
            foreach (var item in other.CustomProperties)
            {
                CustomProperties.AddOrReplace(item.Key, item.Value);
            }
        }
    }
}
