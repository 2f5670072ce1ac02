/*
 * Parses strings into Property<bool>, Property<Vector2> and Property<Vector3>. A string with a
 * space is split there, and its first two tokens go to the two-argument constructor; a string with
 * no space becomes a one-value property. The V2ToString and V3ToString helpers write each vector
 * in the form the matching FromString reads back.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using UnityEngine;

// Property<bool>, Property<Vector2> and Property<Vector3>. Vectors are written "x,y,z" (SaveSystem.V3_SEP,
// invariant culture) without spaces, as a space separates "value default".

namespace AlriVex
{
    public class PropertyBoolConverter : TypeConverter {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
            if (sourceType == typeof(string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            if (value is string) {
                string s = (string) value;
                // Only the first two space-separated tokens are read, so "true false x" ignores
                // "x". A double space leaves an empty second token, and bool.Parse throws
                // FormatException.
                if (s.Contains(' ')) {
                    var tokens = s.Split(' ');
                    // bool.Parse ignores case and surrounding white space, so "True" and "true"
                    // both read as true.
                    return new Property<bool>(bool.Parse(tokens[0]), bool.Parse(tokens[1]));
                } else {
                    return new Property<bool>(bool.Parse(s));
                }
            }
            return base.ConvertFrom(context, culture, value);
        }
    }

    public class PropertyV2Converter : TypeConverter {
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
                    // Each half is its own "x,y" vector, so "1,2 3,4" gives the pair (1,2) and
                    // (3,4).
                    return new Property<Vector2>(V2FromString(tokens[0]), V2FromString(tokens[1]));
                } else {
                    return new Property<Vector2>(V2FromString(s));
                }
            }
            return base.ConvertFrom(context, culture, value);
        }

        public static string V2ToString(Vector2 v) {
            // The invariant culture keeps '.' as the decimal mark, so a locale whose decimal mark
            // is a comma cannot run into the separator; (1.5, -2) writes 1.5, the separator, then
            // -2.
            return v.x.ToString(CultureInfo.InvariantCulture) + SaveSystem.V3_SEP + v.y.ToString(CultureInfo.InvariantCulture);
        }

        static Vector2 V2FromString(string s) {
            // Extra parts after the second are ignored; fewer than two throw
            // IndexOutOfRangeException.
            var tokens = s.Split(SaveSystem.V3_SEP);
            return new Vector2(float.Parse(tokens[0], CultureInfo.InvariantCulture.NumberFormat), float.Parse(tokens[1], CultureInfo.InvariantCulture.NumberFormat));
        }
    }

    public class PropertyV3Converter : TypeConverter {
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
                    // Both halves go through V3FromString, so each must hold three separated
                    // parts.
                    return new Property<Vector3>(V3FromString(tokens[0]), V3FromString(tokens[1]));
                } else {
                    return new Property<Vector3>(V3FromString(s));
                }
            }
            return base.ConvertFrom(context, culture, value);
        }

        public static string V3ToString(Vector3 v) {
            // Written without spaces, since a space splits the value from its default when read
            // back.
            return v.x.ToString(CultureInfo.InvariantCulture) + SaveSystem.V3_SEP + v.y.ToString(CultureInfo.InvariantCulture)
                + SaveSystem.V3_SEP + v.z.ToString(CultureInfo.InvariantCulture);
        }

        static Vector3 V3FromString(string s) {
            // Needs at least three parts; a two-part string throws IndexOutOfRangeException at
            // tokens[2].
            var tokens = s.Split(SaveSystem.V3_SEP);
            return new Vector3(float.Parse(tokens[0], CultureInfo.InvariantCulture.NumberFormat), float.Parse(tokens[1], CultureInfo.InvariantCulture.NumberFormat), float.Parse(tokens[2], CultureInfo.InvariantCulture.NumberFormat));
        }
    }
}
