using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Ixtarex.Templates
{
    /// <summary>
    /// A <see cref="JsonTemplateReader"/> for reading RSON data.
    /// </summary>
    public class RsonTemplateReader : JsonTemplateReader
    {
        /// <summary>
        /// This only selects the Rson format in the shared JSON reader.
        /// </summary>
        public RsonTemplateReader(Stream stream, string sourceName, List<string> excludeLayers) : base(stream, sourceName, JsonTemplateFormat.Rson, excludeLayers) { }
    }
}
