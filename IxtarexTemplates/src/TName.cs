using System;
using System.Text;

namespace Ixtarex.Templates
{
    /// <summary>
    /// The name of a <see cref="TNode"/>: a text value and a <see cref="TNameType"/>. Two names are
    /// equal when their values and kinds are equal; a quoted child and a plain child with the same
    /// value are the same child, since quoting only changes how the name is written.
    /// </summary>
    public struct TName : IEquatable<TName>
    {
        const TNameType QuotedBit = TNameType.Quoted & ~TNameType.Child;

        public static readonly TName Empty = new TName(null, TNameType.None);

        readonly string value;
        readonly TNameType type;

        public TName(string value, TNameType type)
        {
            this.value = value ?? "";
            this.type = type;
        }

        /// <summary>
        /// Gets the text of the name, without any prefix.
        /// </summary>
        public string Value
        {
            get { return value ?? ""; }
        }

        public TNameType Type
        {
            get { return type; }
        }

        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(value); }
        }

        public static TName PropertyName(string name)
        {
            return new TName(name, TNameType.Property);
        }

        public static TName ChildName(string name)
        {
            return new TName(name, TNameType.Child);
        }

        public static TName AttributeName(string name)
        {
            return new TName(name, TNameType.Attribute);
        }

        public static TName NodeName(string name)
        {
            return new TName(name, TNameType.Node);
        }

        /// <summary>
        /// Parses a name written as <see cref="ToString(bool, bool)"/> writes it: "name" is a
        /// property, "@name" an attribute, "/name" a child, "/\"name\"" a quoted child and "#name" a
        /// node. A leading "." (the path form of a property) is accepted too.
        /// </summary>
        public static TName Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return Empty;
            }
            switch (text[0])
            {
                case '@':
                    return AttributeName(text.Substring(1));
                case '#':
                    return NodeName(text.Substring(1));
                case '.':
                    return PropertyName(text.Substring(1));
                case '/':
                    if (text.Length >= 3 && text[1] == '"' && text[text.Length - 1] == '"')
                    {
                        return new TName(Unescape(text.Substring(2, text.Length - 3)), TNameType.Quoted);
                    }
                    return ChildName(text.Substring(1));
                default:
                    return PropertyName(text);
            }
        }

        /// <summary>
        /// A plain string names a property unless it starts with one of the prefixes that
        /// <see cref="Parse"/> reads ("@", "/", "#").
        /// </summary>
        public static explicit operator TName(string text)
        {
            return Parse(text);
        }

        /// <summary>
        /// Formats the name with the prefix of its kind. With <paramref name="separator"/> a
        /// property gets a leading "." so that names can be joined into a path; with
        /// <paramref name="quote"/> a quoted child is written in escaped quotes.
        /// </summary>
        public string ToString(bool separator, bool quote)
        {
            switch (type & ~QuotedBit)
            {
                case TNameType.Property:
                    return separator ? "." + Value : Value;
                case TNameType.Attribute:
                    return "@" + Value;
                case TNameType.Node:
                    return "#" + Value;
                case TNameType.Child:
                    if (quote && (type & QuotedBit) != 0)
                    {
                        return "/\"" + Escape(Value) + "\"";
                    }
                    return "/" + Value;
                default:
                    return Value;
            }
        }

        public override string ToString()
        {
            return ToString(false, true);
        }

        static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        static string Unescape(string text)
        {
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                {
                    i++;
                }
                sb.Append(text[i]);
            }
            return sb.ToString();
        }

        TNameType Kind
        {
            get { return type & ~QuotedBit; }
        }

        public bool Equals(TName other)
        {
            return Kind == other.Kind && string.Equals(Value, other.Value, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return obj is TName && Equals((TName)obj);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode() * 31 + (int)Kind;
        }

        public static bool operator ==(TName a, TName b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(TName a, TName b)
        {
            return !a.Equals(b);
        }
    }
}
