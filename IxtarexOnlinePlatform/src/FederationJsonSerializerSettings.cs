/*
 * Federation installs these as Newtonsoft's default settings, adding credential and
 * custom-property converters.
 */
using Newtonsoft.Json;

namespace Ixtarex.OnlinePlatform
{
    public class FederationJsonSerializerSettings : JsonSerializerSettings
    {
        public FederationJsonSerializerSettings()
        {

            // Deserialization assigns fresh objects instead of merging into ones the constructor
            // already created.
            ObjectCreationHandling = ObjectCreationHandling.Replace;
            Converters.Add(new CredentialConverter());
            Converters.Add(new ICustomPropertiesConverter());
        }
    }
}
