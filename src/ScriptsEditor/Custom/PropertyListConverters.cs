/*
 * Turns the space-joined text form back into a PropertyList of ints or of strings; each converter
 * accepts string sources and hands every other source to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

// PropertyList<T> is written as its elements joined by spaces (PropertyList.ToString).

namespace AlriVex
{
    public class IntListConverter : TypeConverter {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
            if (sourceType == typeof(string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            if (value is string) {
                // Empty entries are dropped, so " 3  7 " gives [3, 7] and "" gives an empty list;
                // a token that is not an integer makes int.Parse throw, and it parses with the
                // current culture rather than the culture argument.
                return new PropertyList<int>(((string) value).Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(t => int.Parse(t)));
            }
            return base.ConvertFrom(context, culture, value);
        }
    }

    public class StringListConverter : TypeConverter {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
            if (sourceType == typeof(string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            if (value is string) {
                // "" is checked first because Split would yield one empty element; otherwise empty
                // entries stay, so "a  b" gives ["a", "", "b"].
                return (string) value == "" ? new PropertyList<string>() : new PropertyList<string>(((string) value).Split(' '));
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
