using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Ixtarex.Templates
{
    /// <summary>
    /// Reads the default template of a file. The static helpers pick the reader from the file
    /// name's extension through <see cref="TemplateManager.Default"/>.
    /// </summary>
    public abstract class TemplateReader : IDisposable
    {
        protected TemplateReader() { }

        /// <summary>
        /// Reads the "default" root template of the source.
        /// </summary>
        public abstract TObject ReadDefaultTemplate();

        /// <summary>
        /// Gets the names of the layers declared in the source.
        /// </summary>
        public virtual IEnumerable<string> GetLayerNames()
        {
            return Enumerable.Empty<string>();
        }

        public virtual void Dispose() { }

        public static TemplateReader FromFile(string fileName, List<string> excludeLayers = null)
        {
            return TemplateManager.Default.CreateReader(fileName, excludeLayers);
        }

        /// <summary>
        /// Creates a reader for a stream; <paramref name="fileName"/> names the format by its extension
        /// and becomes the template's SourceName.
        /// </summary>
        public static TemplateReader FromStream(Stream stream, string fileName, List<string> excludeLayers = null)
        {
            return TemplateManager.Default.CreateReader(stream, fileName, excludeLayers);
        }

        public static TemplateReader FromString(string text, string fileName, List<string> excludeLayers = null)
        {
            return FromStream(new MemoryStream(Encoding.UTF8.GetBytes(text)), fileName, excludeLayers);
        }
    }
}
