using System.Text;
using System;


namespace ExtensionMethods
{
    /// <summary>
    /// Extension methods for .NET's StringBuilder class to aid with garbage collection and
    /// performance.
    /// </summary>
    /// <remarks>
    /// Important: when working with extension methods, the 'this' keyword must always be
    /// fully typed in full as 'this StringBuilder x', where in traditional code we might
    /// abbreviate to 'StringBuilder x'.
    /// </remarks>
    public static class StringBuilderExtensions
    {

        //---- Public Interface ----

        /// <summary>
        /// Concatenates an unsigned integer onto a string builder with optional padding.
        /// </summary>
        public static StringBuilder Concat(this StringBuilder string_builder, uint uint_val, uint pad_amount, char pad_char, uint base_val)
        {
            // Count the number of characters to print
            uint num_chars = 0;
            {
                // The do/while counts zero as one digit.
                uint digit_val = uint_val;
                do
                {
                    // base_val must be between 2 and 16. Zero divides by zero, one never reaches
                    // zero for a nonzero value, and larger bases index past ms_digits.
                    digit_val /= base_val;
                    ++num_chars;
                }
                while (digit_val > 0);
            }


            // Pad first
            string_builder.Append(pad_char, (int)System.Math.Max(pad_amount, num_chars));


            // Append each digit: this is faster than using Insert to insert them all at once
            int final_index = string_builder.Length;
            // The pad characters already appended are overwritten from the end, so 42 with a pad
            // of 4 yields 0042. A pad shorter than the digits leaves exactly the digits.
            while (num_chars > 0)
            {
                --final_index;
                string_builder[final_index] = ms_digits[uint_val % base_val];
                uint_val /= base_val;
                --num_chars;
            }


            return string_builder;
        }

        /// <summary>
        /// Concatenates an unsigned integer onto a string builder.
        /// </summary>
        public static StringBuilder Concat(this StringBuilder string_builder, uint uint_val)
        {
            Concat(string_builder, uint_val, 0, ms_default_pad_char, 10);
            return string_builder;
        }

        /// <summary>
        /// Concatenates an unsigned integer onto a string builder with optional padding.
        /// </summary>
        public static StringBuilder Concat(this StringBuilder string_builder, uint uint_val, uint pad_amount)
        {
            Concat(string_builder, uint_val, pad_amount, ms_default_pad_char, 10);
            return string_builder;
        }

        /// <summary>
        /// Concatenates an unsigned integer onto a string builder with optional padding.
        /// </summary>
        public static StringBuilder Concat(this StringBuilder string_builder, uint uint_val, uint pad_amount, char pad_char)
        {
            Concat(string_builder, uint_val, pad_amount, pad_char, 10);
            return string_builder;
        }


        /// <summary>
        /// Concatenates an integer onto a string builder with optional padding.
        /// </summary>
        public static StringBuilder Concat(this StringBuilder string_builder, int int_val, uint pad_amount, char pad_char, uint base_val)
        {
            if (int_val < 0)
            {
                string_builder.Append('-');
                // Negated with unsigned wrap-around so that int.MinValue is printed correctly
                uint num_to_print = (uint)(-1 - int_val + 1);
                // The sign comes before the padding, so -5 with a pad of 3 gives -005.
                Concat(string_builder, num_to_print, pad_amount, pad_char, base_val);
            }
            else
            {
                Concat(string_builder, (uint)int_val, pad_amount, pad_char, base_val);
            }
            return string_builder;
        }

        /// <summary>
        /// Concatenates an integer onto a string builder.
        /// </summary>
        public static StringBuilder Concat(this StringBuilder string_builder, int int_val)
        {
            Concat(string_builder, int_val, 0, ms_default_pad_char, 10);
            return string_builder;
        }

        /// <summary>
        /// Concatenates an integer onto a string builder with optional padding.
        /// </summary>
        public static StringBuilder Concat(this StringBuilder string_builder, int int_val, uint pad_amount)
        {
            Concat(string_builder, int_val, pad_amount, ms_default_pad_char, 10);
            return string_builder;
        }

        /// <summary>
        /// Concatenates an integer onto a string builder with optional padding.
        /// </summary>
        public static StringBuilder Concat(this StringBuilder string_builder, int int_val, uint pad_amount, char pad_char)
        {
            Concat(string_builder, int_val, pad_amount, pad_char, 10);
            return string_builder;
        }


        /// <summary>
        /// Concatenates a floating-point number onto a string builder with optional decimal
        /// places and padding.
        /// </summary>
        public static StringBuilder Concat(this StringBuilder string_builder, float float_val, uint decimal_places, uint pad_amount, char pad_char)
        {
            if (decimal_places == 0)
            {
                // Simple case
                int rounded_val;

                if (float_val >= 0)
                {
                    // Rounds halves away from zero: 2.5 gives 3 and -2.5 gives -3.
                    rounded_val = (int)(float_val + 0.5f);
                }
                else
                {
                    // This also handles cases where (float_val + 0.5f) == int.MinValue and truncation
                    // would not work correctly
                    rounded_val = (int)(float_val - 0.5f);
                }

                // Goes through the int overload, so padding counts digits only and the sign is
                // written ahead of it.
                Concat(string_builder, rounded_val, pad_amount, pad_char);
            }
            else
            {
                // Slightly more complex case

                // Round to the decimal places first, so a fraction that rounds up carries into the integer part
                float_val = (float)System.Math.Round(float_val, (int)decimal_places, System.MidpointRounding.AwayFromZero);

                // Add integer part of the number, with the sign when it is zero
                int int_part = (int)float_val;
                // -0.25 has an integer part of 0, which would print without its sign.
                if (int_part == 0 && float_val < 0)
                {
                    string_builder.Append('-');
                }
                // For magnitudes of 1 or more int_part carries the sign itself, so the minus again
                // comes before the padding.
                Concat(string_builder, int_part, pad_amount, pad_char);

                // Decimal point
                string_builder.Append('.');

                // Reinterpret fractional part as an integer
                uint num_decimals = decimal_places;
                // Abs keeps the fraction digits positive for negative values. With 2 places, 3.14
                // leaves 0.14, scaled to about 14.
                float fraction = System.Math.Abs(float_val - int_part);
                {
                    // decimal_places is at least 1 in this branch, so the do/while cannot wrap
                    // below zero.
                    do
                    {
                        fraction *= 10;
                        --decimal_places;
                    } while (decimal_places > 0);
                }
                // Adding 0.5 before truncating means a product landing just under a whole number,
                // like 13.9999 for 14, still prints 14.
                fraction += 0.5f;
                // Padding with zeros to the place count keeps leading zeros: 0.05 at 2 places
                // scales to 5 and prints as 05.
                Concat(string_builder, (uint)fraction, num_decimals, '0', 10); // Avoid a negative in the fraction part
            }
            return string_builder;
        }

        /// <summary>
        /// Concatenates a floating-point number onto a string builder.
        /// </summary>
        public static StringBuilder Concat(this StringBuilder string_builder, float float_val)
        {
            Concat(string_builder, float_val, ms_default_decimal_places, 0, ms_default_pad_char);
            return string_builder;
        }

        /// <summary>
        /// Concatenates a floating-point number onto a string builder with optional decimal
        /// places and padding.
        /// </summary>
        public static StringBuilder Concat(this StringBuilder string_builder, float float_val, uint decimal_places)
        {
            Concat(string_builder, float_val, decimal_places, 0, ms_default_pad_char);
            return string_builder;
        }

        /// <summary>
        /// Concatenates a floating-point number onto a string builder with optional decimal
        /// places and padding.
        /// </summary>
        public static StringBuilder Concat(this StringBuilder string_builder, float float_val, uint decimal_places, uint pad_amount)
        {
            Concat(string_builder, float_val, decimal_places, pad_amount, ms_default_pad_char);
            return string_builder;
        }

        //--------

        static readonly char[] ms_digits = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

        /// <summary>
        /// Used by the float overload without a place count, so 1.5 prints as 1.50000.
        /// </summary>
        static readonly uint ms_default_decimal_places = 5;
        static readonly char ms_default_pad_char = '0';

    }

}
