using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.IO;
using System.Threading.Tasks;

namespace Ixtarex.Templates
{
    /// <summary>
    /// This is the object node type. It adds property and child lookups, conversion to and from
    /// objects, and file and stream loading and saving through TemplateManager.Default.
    /// </summary>
    public class TObject : TNode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TObject"/> class.
        /// </summary>
        public TObject() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TObject"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public TObject(TName name) : base(name) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TObject"/> class.
        /// </summary>
        /// <param name="nodes"></param>
        public TObject(params TNode[] nodes) : base(nodes) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TObject"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="nodes"></param>
        public TObject(TName name, params TNode[] nodes) : base(name, nodes) { }

        #region properties

        /// <summary>
        /// Gets all properties contained in this node or an empty enumerable if it has none.
        /// </summary>
        public IEnumerable<TNode> Properties()
        {
            return Nodes().Where(t => t.Name.Type == TNameType.Property);
        }

        /// <summary>
        /// Gets all the declared properties for this node and its base or an empty enumerable if it has none.
        /// </summary>
        public List<TNode> ExtendedProperties()
        {
            return this.ExtendedNodes(TNameType.Property);
        }

        /// <summary>
        /// Gets the property <see cref="TValue"/> with the specified name or null if property isn't found.
        /// </summary>
        /// <param name="name">The name.</param>
        public TNode Property(string name)
        {
            return Node(TName.PropertyName(name));
        }

        /// <summary>
        /// Gets the extended property value.
        /// </summary>
        /// <param name="name">The name.</param>
        public TNode ExtendedProperty(string name)
        {
            return ExtendedNode(TName.PropertyName(name));
        }
        #endregion

        #region objects
        /// <summary>
        /// Gets all child nodes contained in this node or an empty enumerable if it has none.
        /// </summary>
        public IEnumerable<TNode> Children()
        {
            return Nodes().Where(t => t.Name.Type == TNameType.Child);
        }

        /// <summary>
        /// Gets all the declared children for this node and its base or an empty enumerable if it has none.
        /// </summary>
        public List<TNode> ExtendedChildren()
        {
            return this.ExtendedNodes(TNameType.Child);
        }

        /// <summary>
        /// Gets the child <see cref="Value"/> with the specified name or null if child object isn't found.
        /// </summary>
        /// <param name="name">The name.</param>
        public TNode Child(string name)
        {
            return Node(TName.ChildName(name));
        }

        /// <summary>
        /// Gets the extended child value.
        /// </summary>
        /// <param name="name">The name.</param>
        public TNode ExtendedChild(string name)
        {
            return ExtendedNode(TName.ChildName(name));
        }
        #endregion

        #region object instances

        /// <summary>
        /// Creates an instance of type <typeparamref name="T"/> from this template.
        /// </summary>
        public T ToObject<T>(TemplateContext context = null)
        {
            // The cast throws InvalidCastException if the created instance is not a T.
            return (T)TemplateActivator.CreateInstance(this, typeof(T), context);
        }

        /// <summary>
        /// Creates an instance of the specified <paramref name="type" /> from this template.
        /// </summary>
        public object ToObject(Type type = null, TemplateContext context = null)
        {
            return TemplateActivator.CreateInstance(this, type, context);
        }
        #endregion

        /// <summary>
        /// Returns the <see cref="Path"/> for this node.
        /// </summary>
        public override string ToString()
        {
            // The default "G" format returns the path, not the content.
            return ToString("G");
        }

        public string ToString(string format)
        {
            switch(format){
                // "J" writes indented JSON with new lines, and "j" writes compact JSON. Any other
                // format string returns Path.
                case "J":
                case "j":
                    using (var stream = new MemoryStream())
                    {
                        var writer = new JsonTemplateWriter(stream, "$string");
                        // The case of the format letter alone controls both new lines and
                        // indentation.
                        writer.NewLines = char.IsUpper(format.First());
                        writer.Indentation = char.IsUpper(format.First()) ? writer.Indentation : 0;
                        writer.WriteDefaultTemplate(this, null);
                        var bytes = stream.ToArray();
                        // The stream is decoded as UTF-8.
                        return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                    }
                default:
                    return Path;
            }
        }
        #region managament
        /// <summary>
        /// Creates a <see cref="TObject"/> from the specified instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        public static TObject FromObject(object instance)
        {
            // The cast throws if CreateTemplate returns a node that is not a TObject.
            return (TObject)TemplateActivator.CreateTemplate(instance, null);
        }

        /// <summary>
        /// Saves this instance to the file named by the <see cref="SourceName"/> annotation.
        /// </summary>
        public void Save()
        {
            // SourceName is an annotation and may be null for templates that were not loaded from
            // a file.
            Save(SourceName);
        }

        /// <summary>
        /// Saves this instance to a file.
        /// </summary>
        public void Save(string fileName)
        {
            TemplateManager.Default.SaveTemplate(this, fileName);
        }

        /// <summary>
        /// Saves this instance to a <see cref="Stream" />  using the specified <paramref name="fileName" /> format.
        /// </summary>
        public void Save(Stream stream, string fileName)
        {
            TemplateManager.Default.SaveTemplate(this, stream, fileName);
        }

        /// <summary>
        /// Creates an instance of <see cref="TObject" /> from a file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="excludeLayers">A list of layer names that should be excluded from the root of the template</param>
        public static TObject FromFile(string fileName, List<string> excludeLayers = null)
        {
            return TemplateManager.Default.GetTemplate(fileName, excludeLayers);
        }

        /// <summary>
        /// Creates an instance of <see cref="TObject" /> from a file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="excludeLayers">A list of layer names that should be excluded from the root of the template</param>
        /// <returns>A task representing the parsing operation, that has as a result the root <see cref="TObject"/> if sucessful.</returns>
        public static Task<TObject> FromFileAsync(string fileName, List<string> excludeLayers = null)
        {
            return TemplateManager.Default.GetTemplateAsync(fileName, excludeLayers);
        }

        /// <summary>
        /// Creates an instance of <see cref="TObject" /> from a <see cref="Stream" />.  The file format must match the extension in <paramref name="fileName" />.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="fileName">Name of the file (and format) the stream came from.</param>
        /// <param name="excludeLayers">A list of layer names that should be excluded from the root of the template</param>
        public static TObject FromStream(Stream stream, string fileName, List<string> excludeLayers = null)
        {
            return TemplateManager.Default.LoadTemplate(stream, fileName, excludeLayers);
        }

        /// <summary>
        /// Creates an instance of <see cref="TObject" /> from a <see cref="Stream" />. The file format must match the extension in <paramref name="fileName" />.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="fileName">Name of the file (and format) the stream came from.</param>
        /// <param name="excludeLayers">A list of layer names that should be excluded from the root of the template</param>
        /// <returns>A task representing the parsing operation, that has as a result the root <see cref="TObject"/> if sucessful.</returns>
        public static async Task<TObject> FromStreamAsync(Stream stream, string fileName, List<string> excludeLayers = null)
        {
            return await TemplateManager.Default.LoadTemplateAsync(stream, fileName, excludeLayers);
        }

        #endregion
    }

}
