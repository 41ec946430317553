using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Ixtarex.Templates
{
    /// <summary>
    /// A <see cref="JsonTemplateReader"/> for reading Bson data.
    /// </summary>
    public class BsonTemplateReader : JsonTemplateReader
    {
        /// <summary>
        /// This only selects the Bson format in the shared JSON reader.
        /// </summary>
        public BsonTemplateReader(Stream stream, string sourceName, List<string> excludeLayers) : base(stream, sourceName, JsonTemplateFormat.Bson, excludeLayers) { }
    }
}
