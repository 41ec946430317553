using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// The answer of config/{clientId}/datacenters/{dc}/urls: a JSON object whose "status" is the
    /// game's state on the backend and whose other text members are the urls of the services found
    /// without discovery, by service name ("pandora", "game_portal"...).
    /// </summary>
    public class Configuration
    {
        public enum ConfigStatus
        {
            Unknown,
            Active,
            Maintenance,
            Disabled,
        }

        public Configuration(string json)
        {
            var root = JObject.Parse(json);
            Services = new Dictionary<string, string>();
            foreach (var property in root.Properties())
            {
                if (property.Name == "status")
                {
                    Status = Enum.TryParse((string)property.Value, true, out ConfigStatus status) ? status : ConfigStatus.Unknown;
                }
                else if (property.Value.Type == JTokenType.String)
                {
                    Services[property.Name] = (string)property.Value;
                }
            }
        }

        public ConfigStatus Status { get; }

        public Dictionary<string, string> Services { get; }
    }

    /// <summary>
    /// The answer of config/{clientId}/datacenters: a JSON array of
    /// {"name": ..., "preferred": true|false, "status": ...}.
    /// </summary>
    public class Datacenters
    {
        public class Datacenter
        {
            public string Name { get; set; }
            public bool Preferred { get; set; }
            public string Status { get; set; }
        }

        public Datacenters(string json)
        {
            All = (JToken.Parse(json) as JArray ?? new JArray())
                .OfType<JObject>()
                .Select(o => new Datacenter { Name = (string)o["name"], Preferred = (bool?)o["preferred"] ?? false, Status = (string)o["status"] })
                .ToList();
        }

        public List<Datacenter> All { get; }

        /// <summary>
        /// The first preferred datacenter, else the first one; one without name when the list is
        /// empty.
        /// </summary>
        public Datacenter Prefered => All.FirstOrDefault(d => d.Preferred) ?? All.FirstOrDefault() ?? new Datacenter();
    }
}
