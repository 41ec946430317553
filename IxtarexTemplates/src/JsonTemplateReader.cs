using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

namespace Ixtarex.Templates
{
    /// <summary>
    /// Reads a template written as a JSON object (or its RSON and BSON forms). Each key is a
    /// <see cref="TName"/> as TName.Parse reads it: "Name" a property, "@name" an attribute,
    /// "/Name" a child, "/\"Name\"" a quoted child, "#Name" a node. An object value becomes a
    /// <see cref="TObject"/>, any other value a <see cref="TValue"/> (arrays as lists). The key
    /// "$base" declares the base of the object that holds it: a string names a template file, an
    /// object is an inline base. The outer object is the "default" template.
    /// </summary>
    public class JsonTemplateReader : TemplateReader
    {
        /// <summary>
        /// The key that declares the base of an object.
        /// </summary>
        public const string BaseKey = "$base";

        readonly Stream stream;
        readonly string sourceName;
        readonly JsonTemplateFormat format;
        readonly List<string> excludeLayers;
        TObject template;

        /// <summary>
        /// Reads plain JSON.
        /// </summary>
        public JsonTemplateReader(Stream stream, string sourceName, List<string> excludeLayers) : this(stream, sourceName, JsonTemplateFormat.Json, excludeLayers) { }

        public JsonTemplateReader(Stream stream, string sourceName, JsonTemplateFormat format, List<string> excludeLayers)
        {
            this.stream = stream;
            this.sourceName = sourceName;
            this.format = format;
            this.excludeLayers = excludeLayers;
        }

        public JsonTemplateFormat Format
        {
            get { return format; }
        }

        /// <summary>
        /// Reads the whole source on the first call and returns the same tree afterwards. Sub nodes
        /// of the root whose layer is in the excluded layers are left out.
        /// </summary>
        public override TObject ReadDefaultTemplate()
        {
            if (template == null)
            {
                template = Read();
                template.SourceName = sourceName;
                if (excludeLayers != null && excludeLayers.Count > 0)
                {
                    foreach (var node in template.Nodes().ToList())
                    {
                        if (excludeLayers.Contains(LayerOf(node)))
                        {
                            node.RemoveSelf();
                        }
                    }
                }
            }
            return template;
        }

        /// <summary>
        /// The layers of the root's sub nodes; a node without a layer attribute is in "default".
        /// </summary>
        public override IEnumerable<string> GetLayerNames()
        {
            return ReadDefaultTemplate().Nodes().Select(LayerOf).Distinct().ToList();
        }

        static string LayerOf(TNode node)
        {
            return node.Node(TNode.LayerName).GetValue<string>(null) ?? "default";
        }

        TObject Read()
        {
            JsonReader reader = format == JsonTemplateFormat.Bson
                ? (JsonReader)new BsonReader(stream)
                : new JsonTextReader(new StreamReader(stream, Encoding.UTF8, true, 4096, true));
            reader.DateParseHandling = DateParseHandling.None;
            reader.CloseInput = false;
            try
            {
                if (!Next(reader) || reader.TokenType != JsonToken.StartObject)
                {
                    throw Error(reader, "A template must be a JSON object");
                }
                var root = new TObject(TName.NodeName("default"));
                ReadObjectContent(reader, root);
                if (format != JsonTemplateFormat.Bson && Next(reader))
                {
                    throw Error(reader, "Unexpected content after the template");
                }
                return root;
            }
            catch (JsonException e)
            {
                throw new TemplateException(string.Format("{0}: {1}", sourceName, e.Message), e);
            }
        }

        /// <summary>
        /// Moves to the next token that is not a comment. Comments are part of RSON only.
        /// </summary>
        bool Next(JsonReader reader)
        {
            while (reader.Read())
            {
                if (reader.TokenType != JsonToken.Comment)
                {
                    return true;
                }
                if (format == JsonTemplateFormat.Json)
                {
                    throw Error(reader, "Comments are not allowed in JSON templates");
                }
            }
            return false;
        }

        void ReadObjectContent(JsonReader reader, TObject obj)
        {
            while (Next(reader) && reader.TokenType != JsonToken.EndObject)
            {
                if (reader.TokenType != JsonToken.PropertyName)
                {
                    throw Error(reader, "A name was expected");
                }
                var key = (string)reader.Value;
                if (!Next(reader))
                {
                    throw Error(reader, "A value was expected");
                }
                if (key == BaseKey)
                {
                    obj.DeclaredBase = ReadBase(reader);
                    continue;
                }
                var node = ReadValue(reader);
                node.Name = TName.Parse(key);
                // The conflict check makes a repeated name a TemplateException.
                obj.Add(node, true);
            }
        }

        TNode ReadBase(JsonReader reader)
        {
            if (reader.TokenType == JsonToken.StartObject)
            {
                var inline = new TObject(TName.NodeName("base"));
                ReadObjectContent(reader, inline);
                return inline;
            }
            var path = reader.Value as string;
            if (string.IsNullOrEmpty(path))
            {
                throw Error(reader, "A base must be a file name or an object");
            }
            return TemplateManager.Default.GetTemplate(path);
        }

        TNode ReadValue(JsonReader reader)
        {
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    var obj = new TObject();
                    ReadObjectContent(reader, obj);
                    return obj;
                case JsonToken.StartArray:
                    return new TValue(ReadArray(reader));
                default:
                    return new TValue(ReadPrimitive(reader));
            }
        }

        List<object> ReadArray(JsonReader reader)
        {
            var list = new List<object>();
            while (Next(reader) && reader.TokenType != JsonToken.EndArray)
            {
                switch (reader.TokenType)
                {
                    case JsonToken.StartObject:
                        var obj = new TObject();
                        ReadObjectContent(reader, obj);
                        list.Add(obj);
                        break;
                    case JsonToken.StartArray:
                        list.Add(ReadArray(reader));
                        break;
                    default:
                        list.Add(ReadPrimitive(reader));
                        break;
                }
            }
            return list;
        }

        object ReadPrimitive(JsonReader reader)
        {
            switch (reader.TokenType)
            {
                case JsonToken.Integer:
                    return Convert.ToInt64(reader.Value);
                case JsonToken.Float:
                    return Convert.ToDouble(reader.Value);
                case JsonToken.String:
                case JsonToken.Boolean:
                case JsonToken.Null:
                case JsonToken.Undefined:
                    return reader.Value;
                case JsonToken.Bytes:
                    return reader.Value;
                default:
                    throw Error(reader, "Unexpected " + reader.TokenType);
            }
        }

        TemplateException Error(JsonReader reader, string message)
        {
            var info = reader as IJsonLineInfo;
            if (info != null && info.HasLineInfo())
            {
                return new TemplateException(string.Format("{0}({1},{2}): {3}", sourceName, info.LineNumber, info.LinePosition, message));
            }
            return new TemplateException(string.Format("{0}: {1}", sourceName, message));
        }

        public override void Dispose()
        {
            stream.Dispose();
        }
    }
}
