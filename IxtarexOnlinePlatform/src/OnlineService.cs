/*
 * Names the backend services the platform talks to: each value pairs a service name string with a
 * flag exposed as IsFedService. The predefined values are exposed as static properties, FromName
 * builds a value from any string, and the implicit conversion lets a value stand wherever a string
 * name is expected. FedServices lists the predefined values that have the flag on, apart from
 * EnvironmentSwitcher.
 */
using System.Collections.Generic;

namespace Ixtarex.OnlinePlatform
{
    public struct OnlineService
    {
        /// <summary>
        /// Null in a default-constructed value, because a struct can exist without going through
        /// the private constructor.
        /// </summary>
        private string service;

        /// <summary>
        /// Set only by the private constructor; a default value reads false.
        /// </summary>
        internal bool IsFedService { get; private set; }

        private static readonly OnlineService environmentSwitcher = new OnlineService("eve", true);

        private OnlineService(string service, bool fedService = true)
        {
            this.service = service;
            this.IsFedService = fedService;
        }

        /// <summary>
        /// Yields the raw name, which is null for a default value, whereas ToString returns an
        /// empty string in that case.
        /// </summary>
        public static implicit operator string(OnlineService service)
        {
            return service.service;
        }

        /// <summary>
        /// Any name is accepted and always gets the flag set, so FromName cannot produce an
        /// unflagged value such as Discovery.
        /// </summary>
        public static OnlineService FromName(string service)
        {
            return new OnlineService(service, true);
        }

        public override string ToString()
        {
            return service ?? "";
        }

        public static OnlineService EnvironmentSwitcher
        {
            get { return OnlineService.environmentSwitcher; }
        }

        /// <summary>
        /// These seven values are created with the flag off and are not part of FedServices.
        /// </summary>
        private static readonly OnlineService discovery = new OnlineService("pandora", false);

        private static readonly OnlineService gameportal = new OnlineService("game_portal", false);

        private static readonly OnlineService adsAgency = new OnlineService("ads_agency", false);

        private static readonly OnlineService marketing = new OnlineService("marketing_site", false);

        private static readonly OnlineService ecommerce = new OnlineService("ecomm_api_root", false);

        private static readonly OnlineService crmIap = new OnlineService("crm_iap", false);

        private static readonly OnlineService tracking = new OnlineService("etsv2", false);

        public static OnlineService GamePortal { get { return gameportal; } }

        public static OnlineService AdsAgency { get { return adsAgency; } }

        public static OnlineService Marketing { get { return marketing; } }

        public static OnlineService Ecommerce { get { return ecommerce; } }

        public static OnlineService CrmIap { get { return crmIap; } }

        public static OnlineService Tracking { get { return tracking; } }

        public static OnlineService Discovery { get { return discovery; } }

        /// <summary>
        /// These twelve values are created with the flag on and together make up FedServices.
        /// </summary>
        private static readonly OnlineService authentication = new OnlineService("auth", true);

        private static readonly OnlineService storage = new OnlineService("storage", true);

        private static readonly OnlineService leaderboard = new OnlineService("leaderboard", true);

        private static readonly OnlineService alert = new OnlineService("alert", true);

        private static readonly OnlineService configuration = new OnlineService("config", true);

        private static readonly OnlineService groupchat = new OnlineService("groupchat", true);

        private static readonly OnlineService lobby = new OnlineService("lobby", true);

        private static readonly OnlineService matchmaker = new OnlineService("matchmaker", true);

        private static readonly OnlineService message = new OnlineService("message", true);

        private static readonly OnlineService social = new OnlineService("social", true);

        private static readonly OnlineService asset = new OnlineService("asset", true);

        private static readonly OnlineService gameStats = new OnlineService("game_stats", true);

        public static OnlineService Authentication { get { return authentication; } }

        public static OnlineService Storage { get { return storage; } }

        public static OnlineService Leaderboard { get { return leaderboard; } }

        public static OnlineService Alert { get { return alert; } }

        public static OnlineService Configuration { get { return configuration; } }

        public static OnlineService GroupChat { get { return groupchat; } }

        public static OnlineService Lobby { get { return lobby; } }

        public static OnlineService Matchmaker { get { return matchmaker; } }

        public static OnlineService Message { get { return message; } }

        public static OnlineService Social { get { return social; } }

        public static OnlineService Asset { get { return asset; } }

        public static OnlineService GameStats { get { return gameStats; } }

        /// <summary>
        /// Static initializers run in declaration order, so this list has to stay below the fields
        /// its properties read; placed above them, it would capture default values with null names
        /// and the flag off.
        /// </summary>
        public static List<OnlineService> FedServices = new List<OnlineService>() {
            Authentication,
            Storage,
            Leaderboard,
            Alert,
            Configuration,
            GroupChat,
            Lobby,
            Matchmaker,
            Message,
            Social,
            Asset,
            GameStats,
        };
    }
}
