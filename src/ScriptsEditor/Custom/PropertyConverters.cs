/*
 * Three TypeConverters build Property<float>, Property<int> and Property<string> from a string.
 * The string holds either one value or two space-separated values, which go to the two-argument
 * Property constructor. Any input that is not a string is passed to the base TypeConverter.
 */
using RuntimeEditor;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
/// <summary>
/// TypeConverters convert from an XML string to a C# variable. In the case of Property<T>
/// the constructor of Property<T> is the only public gateway that sets a default value which
/// may be parsed from this string.
/// </summary>

namespace AlriVex
{
    public class PropertyFloatConverter : TypeConverter {
        /// <summary>
        /// Only string input is claimed here; any other source type is left to the base class.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
            if (sourceType == typeof(string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            if (value is string) {
                string s = (string) value;
                // Only the first two tokens are used, so extra tokens are ignored; "1.5 2" gives
                // Property<float>(1.5, 2). Parsing uses the invariant culture, so the decimal
                // separator is a dot whatever culture is passed in. A double space yields an empty
                // token, and float.Parse then throws FormatException.
                if (s.Contains(' ')) {
                    var tokens = s.Split(' ');
                    return new Property<float>(float.Parse(tokens[0], CultureInfo.InvariantCulture.NumberFormat), float.Parse(tokens[1], CultureInfo.InvariantCulture.NumberFormat));
                } else {
                    return new Property<float>(float.Parse(s, CultureInfo.InvariantCulture.NumberFormat));
                }
            }
            return base.ConvertFrom(context, culture, value);
        }
    }

    public class PropertyIntConverter : TypeConverter {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
            if (sourceType == typeof(string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            if (value is string) {
                string s = (string) value;
                if (s.Contains(' ')) {
                    var tokens = s.Split(' ');
                    // int.Parse here uses the current thread culture rather than the culture
                    // argument. A non-numeric token throws FormatException, and a value outside
                    // the int range throws OverflowException.
                    return new Property<int>(int.Parse(tokens[0]), int.Parse(tokens[1]));
                } else {
                    return new Property<int>(int.Parse(s));
                }
            }
            return base.ConvertFrom(context, culture, value);
        }
    }

    public class PropertyStringConverter: TypeConverter {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
            if (sourceType == typeof(string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            if (value is string) {
                string s = (string) value;
                if (s.Contains(' ')) {
                    var tokens = s.Split(' ');
                    // A single value cannot contain a space: "a b" becomes Property<string>("a",
                    // "b"), and any text after a second space is dropped.
                    return new Property<string>(tokens[0], tokens[1]);
                } else {
                    return new Property<string>(s);
                }
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
