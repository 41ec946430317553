using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Ixtarex.Templates
{
    /// <summary>
    /// Picks template readers by file extension, opens template files and keeps the templates read
    /// from files, so that every template naming a file as its base shares one tree.
    /// </summary>
    public class TemplateManager
    {
        /// <summary>
        /// The manager that TObject.FromFile, TemplateReader.FromFile and file bases use.
        /// </summary>
        public static TemplateManager Default { get; set; } = new TemplateManager();

        /// <summary>
        /// When set, nodes follow their declared base's replacement (see TNode.DeclaredBase).
        /// </summary>
        public static bool SupportsHotReloading { get; set; }

        readonly Dictionary<string, Type> readerTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, TObject> templates = new Dictionary<string, TObject>(StringComparer.OrdinalIgnoreCase);

        public TemplateManager()
        {
            RegisterReader(".tx", typeof(RsonTemplateReader));
            RegisterReader(".ui", typeof(RsonTemplateReader));
            RegisterReader(".rson", typeof(RsonTemplateReader));
            RegisterReader(".json", typeof(JsonTemplateReader));
            RegisterReader(".bson", typeof(BsonTemplateReader));
            OpenRead = fileName => File.OpenRead(GetFullPath(fileName));
            OpenWrite = fileName => File.Create(GetFullPath(fileName));
        }

        /// <summary>
        /// The folder that relative template file names are read from and saved to; null means the
        /// current folder.
        /// </summary>
        public string RootPath { get; set; }

        /// <summary>
        /// Opens a template file for reading. The engine may replace this with its own file system.
        /// </summary>
        public Func<string, Stream> OpenRead { get; set; }

        /// <summary>
        /// Opens (creating or emptying) a template file for writing.
        /// </summary>
        public Func<string, Stream> OpenWrite { get; set; }

        public string GetFullPath(string fileName)
        {
            if (RootPath == null || Path.IsPathRooted(fileName))
            {
                return fileName;
            }
            return Path.Combine(RootPath, fileName);
        }

        /// <summary>
        /// Registers the reader type for an extension (with its dot). A reader type has either a
        /// (Stream, string, List&lt;string&gt;) constructor, for readers of any stream, or a
        /// (string, List&lt;string&gt;) constructor, for readers that open the named file themselves.
        /// </summary>
        public void RegisterReader(string extension, Type readerType)
        {
            if (!typeof(TemplateReader).IsAssignableFrom(readerType))
            {
                throw new ArgumentException(readerType + " is not a TemplateReader", "readerType");
            }
            readerTypes[extension] = readerType;
        }

        Type GetReaderType(string fileName)
        {
            Type type;
            if (!readerTypes.TryGetValue(Path.GetExtension(fileName ?? ""), out type))
            {
                throw new TemplateException(string.Format("No template reader for '{0}'", fileName));
            }
            return type;
        }

        static ConstructorInfo StreamConstructor(Type type)
        {
            return type.GetConstructor(new[] { typeof(Stream), typeof(string), typeof(List<string>) });
        }

        public TemplateReader CreateReader(string fileName, List<string> excludeLayers)
        {
            var type = GetReaderType(fileName);
            var fileConstructor = type.GetConstructor(new[] { typeof(string), typeof(List<string>) });
            if (fileConstructor != null)
            {
                return (TemplateReader)Invoke(fileConstructor, fileName, excludeLayers);
            }
            Stream stream;
            try
            {
                stream = OpenRead(fileName);
            }
            catch (IOException e)
            {
                throw new TemplateException(string.Format("Cannot read template '{0}': {1}", fileName, e.Message), e);
            }
            return CreateReader(stream, fileName, excludeLayers);
        }

        public TemplateReader CreateReader(Stream stream, string fileName, List<string> excludeLayers)
        {
            var type = GetReaderType(fileName);
            var constructor = StreamConstructor(type);
            if (constructor == null)
            {
                throw new TemplateException(string.Format("The reader for '{0}' cannot read a stream", fileName));
            }
            return (TemplateReader)Invoke(constructor, stream, fileName, excludeLayers);
        }

        static object Invoke(ConstructorInfo constructor, params object[] arguments)
        {
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// Gets the template of a file, read once and then shared. A read with excluded layers is
        /// not shared, since it holds less than the file.
        /// </summary>
        public TObject GetTemplate(string fileName, List<string> excludeLayers = null)
        {
            if (excludeLayers != null && excludeLayers.Count > 0)
            {
                using (var reader = CreateReader(fileName, excludeLayers))
                {
                    return reader.ReadDefaultTemplate();
                }
            }
            var key = fileName.Replace('\\', '/');
            lock (templates)
            {
                TObject template;
                if (templates.TryGetValue(key, out template))
                {
                    return template;
                }
            }
            TObject read;
            using (var reader = CreateReader(fileName, null))
            {
                read = reader.ReadDefaultTemplate();
            }
            lock (templates)
            {
                TObject template;
                if (templates.TryGetValue(key, out template))
                {
                    return template;
                }
                templates[key] = read;
                return read;
            }
        }

        public Task<TObject> GetTemplateAsync(string fileName, List<string> excludeLayers = null)
        {
            return Task.Run(() => GetTemplate(fileName, excludeLayers));
        }

        /// <summary>
        /// Reads a template from a stream; it is not kept.
        /// </summary>
        public TObject LoadTemplate(Stream stream, string fileName, List<string> excludeLayers = null)
        {
            using (var reader = CreateReader(stream, fileName, excludeLayers))
            {
                return reader.ReadDefaultTemplate();
            }
        }

        public Task<TObject> LoadTemplateAsync(Stream stream, string fileName, List<string> excludeLayers = null)
        {
            return Task.Run(() => LoadTemplate(stream, fileName, excludeLayers));
        }

        /// <summary>
        /// Forgets the templates read so far, so the next GetTemplate reads the files again.
        /// </summary>
        public void Clear()
        {
            lock (templates)
            {
                templates.Clear();
            }
        }

        public void SaveTemplate(TObject template, string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new TemplateException("The template has no file name to save to");
            }
            using (var stream = OpenWrite(fileName))
            {
                SaveTemplate(template, stream, fileName);
            }
        }

        /// <summary>
        /// Writes the template in the format of <paramref name="fileName"/>'s extension: BSON for
        /// ".bson", JSON text for the others.
        /// </summary>
        public void SaveTemplate(TObject template, Stream stream, string fileName)
        {
            var bson = typeof(BsonTemplateReader).IsAssignableFrom(GetReaderType(fileName));
            var writer = new JsonTemplateWriter(stream, fileName, bson ? JsonTemplateFormat.Bson : JsonTemplateFormat.Json);
            writer.WriteDefaultTemplate(template, null);
        }
    }
}
