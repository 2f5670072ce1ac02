/*
 * TypeConverters that turn strings into Vector2, Vector3 and EntityType values; input that is not
 * a string goes to the base TypeConverter. The Vector2 converter reuses the Vector3 converter's
 * Tokens, so both read the parenthesized ToString form.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using UnityEngine;

// Converters for plain fields. Vector2/Vector3 are written by their ToString: "(1.0, 2.0, 3.0)".
// A merged "save base" pair keeps the first (the save's) value.

namespace AlriVex
{
    public class V2Converter : TypeConverter {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
            if (sourceType == typeof(string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            if (value is string) {
                var tokens = V3Converter.Tokens((string) value);
                // Only the first two tokens are used, so "(1.0, 2.0, 3.0)" also parses, to (1, 2).
                return new Vector2(float.Parse(tokens[0], CultureInfo.InvariantCulture.NumberFormat), float.Parse(tokens[1], CultureInfo.InvariantCulture.NumberFormat));
            }
            return base.ConvertFrom(context, culture, value);
        }
    }

    public class V3Converter : TypeConverter {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
            if (sourceType == typeof(string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            if (value is string) {
                var tokens = Tokens((string) value);
                // float.Parse allows leading white space by default, so the space after each comma
                // from Tokens is accepted.
                return new Vector3(float.Parse(tokens[0], CultureInfo.InvariantCulture.NumberFormat), float.Parse(tokens[1], CultureInfo.InvariantCulture.NumberFormat), float.Parse(tokens[2], CultureInfo.InvariantCulture.NumberFormat));
            }
            return base.ConvertFrom(context, culture, value);
        }

        // "(1.0, 2.0, 3.0)" -> { "1.0", " 2.0", " 3.0" }
        public static string[] Tokens(string s) {
            // Without '(' the start is 0. Without ')' the length turns negative and Substring
            // throws ArgumentOutOfRangeException.
            int start = s.IndexOf('(') + 1;
            return s.Substring(start, s.IndexOf(')') - start).Split(',');
        }
    }

    public class EntityTypeConverter : TypeConverter {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
            if (sourceType == typeof(string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            if (value is string) {
                // Enum.Parse is case-sensitive here, throws ArgumentException for an unknown name,
                // and also accepts numeric strings.
                return Enum.Parse(typeof(EntityType), (string) value);
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
