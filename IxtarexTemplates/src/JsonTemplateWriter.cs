using System;
using System.Collections;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

namespace Ixtarex.Templates
{
    /// <summary>
    /// Writes a template in the form that <see cref="JsonTemplateReader"/> reads. A declared base
    /// that is the root of a template file is written as that file's name, any other declared base
    /// inline. Text formats are written as plain JSON, which is also valid RSON.
    /// </summary>
    public class JsonTemplateWriter
    {
        readonly Stream stream;
        readonly string sourceName;
        readonly JsonTemplateFormat format;

        public JsonTemplateWriter(Stream stream, string sourceName) : this(stream, sourceName, JsonTemplateFormat.Json) { }

        public JsonTemplateWriter(Stream stream, string sourceName, JsonTemplateFormat format)
        {
            this.stream = stream;
            this.sourceName = sourceName;
            this.format = format;
            NewLines = true;
            Indentation = 4;
        }

        /// <summary>
        /// Whether each name starts a new line. Without new lines the text is compact.
        /// </summary>
        public bool NewLines { get; set; }

        /// <summary>
        /// The number of spaces per nesting level when <see cref="NewLines"/> is set.
        /// </summary>
        public int Indentation { get; set; }

        /// <summary>
        /// Writes <paramref name="template"/> as the default template. With a
        /// <paramref name="layer"/>, only the nodes of that layer are written (see TNode.ExtractLayer).
        /// </summary>
        public void WriteDefaultTemplate(TNode template, string layer)
        {
            if (layer != null)
            {
                template = template.ExtractLayer(layer) ?? new TObject(template.Name);
            }
            JsonWriter writer;
            if (format == JsonTemplateFormat.Bson)
            {
                writer = new BsonWriter(stream);
            }
            else
            {
                var textWriter = new JsonTextWriter(new StreamWriter(stream, new UTF8Encoding(false), 4096, true));
                textWriter.Formatting = NewLines ? Formatting.Indented : Formatting.None;
                textWriter.Indentation = Indentation;
                textWriter.IndentChar = ' ';
                writer = textWriter;
            }
            writer.CloseOutput = false;
            WriteObject(writer, template);
            writer.Flush();
        }

        void WriteObject(JsonWriter writer, TNode node)
        {
            writer.WriteStartObject();
            var declaredBase = node.DeclaredBase;
            if (declaredBase != null)
            {
                writer.WritePropertyName(JsonTemplateReader.BaseKey);
                if (declaredBase.IsRoot && declaredBase.SourceName != null)
                {
                    writer.WriteValue(declaredBase.SourceName);
                }
                else
                {
                    WriteObject(writer, declaredBase);
                }
            }
            foreach (var sub in node.Nodes())
            {
                writer.WritePropertyName(sub.Name.ToString(false, true));
                WriteNode(writer, sub);
            }
            writer.WriteEndObject();
        }

        void WriteNode(JsonWriter writer, TNode node)
        {
            var value = node as TValue;
            if (value != null)
            {
                WriteValue(writer, value.Value);
            }
            else
            {
                WriteObject(writer, node);
            }
        }

        void WriteValue(JsonWriter writer, object value)
        {
            if (value == null)
            {
                writer.WriteNull();
            }
            else if (value is TNode)
            {
                WriteNode(writer, (TNode)value);
            }
            else if (value is string || value is byte[])
            {
                writer.WriteValue(value);
            }
            else if (value is Enum)
            {
                writer.WriteValue(value.ToString());
            }
            else if (value is IEnumerable)
            {
                writer.WriteStartArray();
                foreach (var item in (IEnumerable)value)
                {
                    WriteValue(writer, item);
                }
                writer.WriteEndArray();
            }
            else if (value is bool || value is char || value.GetType().IsPrimitive || value is decimal)
            {
                writer.WriteValue(value);
            }
            else
            {
                writer.WriteValue(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            }
        }
    }
}
