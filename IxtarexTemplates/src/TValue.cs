using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Ixtarex.Templates
{
    /// <summary>
    /// A leaf node holding a value: a string, a number, a bool, null, or a list (a
    /// <see cref="List{T}"/> of values and unnamed <see cref="TObject"/> items) read from an array.
    /// </summary>
    public class TValue : TNode
    {
        object value;

        public TValue(object value)
        {
            this.value = value;
        }

        public TValue(TName name, object value) : base(name)
        {
            this.value = value;
        }

        public object Value
        {
            get { return value; }
            set
            {
                if (!Equals(this.value, value))
                {
                    this.value = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Gets the value converted to <typeparamref name="T"/>.
        /// </summary>
        public T GetValue<T>()
        {
            return (T)ConvertValue(value, typeof(T));
        }

        /// <summary>
        /// Converts a value read from a template to <paramref name="type"/>. Numbers are read as
        /// long or double, and enums as their names, so these are converted with the invariant
        /// culture; strings go through the type's TypeConverter when it has one.
        /// </summary>
        public static object ConvertValue(object value, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            if (value == null)
            {
                if (type.IsValueType && underlying == null)
                {
                    return Activator.CreateInstance(type);
                }
                return null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            type = underlying ?? type;
            if (type.IsEnum)
            {
                var text = value as string;
                if (text != null)
                {
                    return Enum.Parse(type, text, true);
                }
                return Enum.ToObject(type, Convert.ChangeType(value, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture));
            }
            if (value is string && type != typeof(object))
            {
                var converter = System.ComponentModel.TypeDescriptor.GetConverter(type);
                if (converter != null && converter.CanConvertFrom(typeof(string)))
                {
                    return converter.ConvertFromInvariantString((string)value);
                }
            }
            if (type == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    public static class TNodeExtensions
    {
        /// <summary>
        /// Gets the value of a <see cref="TValue"/> node converted to <typeparamref name="T"/>, or
        /// <paramref name="defaultValue"/> when the node is null, is not a value, or cannot be
        /// converted.
        /// </summary>
        public static T GetValue<T>(this TNode node, T defaultValue)
        {
            var value = node as TValue;
            if (value == null)
            {
                return defaultValue;
            }
            try
            {
                return (T)TValue.ConvertValue(value.Value, typeof(T));
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException || e is ArgumentException || e is NotSupportedException)
            {
                return defaultValue;
            }
        }
    }
}
