using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Globalization;

namespace MetaScope.Molfile
{
    /// <summary>
    /// Parses a line composed of a series of fixed length values.
    /// Each read function uses a parser with a fixed length to read the required value
    /// from the line. This is faster than using regexes, though less powerful in theory.
    /// </summary>
    public class FixedLengthLineReader
    {
        /// <summary>
        /// Defines a method that attempts to parse a value of a given type from an input string.
        /// </summary>
        /// <typeparam name="T">The type of the value to try to parse from the input string.</typeparam>
        /// <param name="input">The input string.</param>
        /// <param name="value">The output, if any, from the parser.</param>
        /// <returns>
        /// whether <paramref name="input"/> was parsed successfully to a value of type 
        /// <typeparamref name="T"/>.
        /// </returns>
        public delegate bool TryParser<T>(string input, out T value);

        // The remaining characters in the line.
        private StringBuilder line;

        /// <summary>
        /// Holds the contents of the line, before any characters are read from it.
        /// </summary>
        public readonly string Input;
        
        public FixedLengthLineReader(string input)
        {
            Input = input;
            line = new StringBuilder(input);
        }

        /// <summary>
        /// Reads <paramref name="length"/> characters from the line as a string. 
        /// Leading and trailing whitespace is removed from the returned string.
        /// </summary>
        public string ReadString(int length)
        {
            string res = line.ToString(0, length).Trim();
            line = line.Remove(0, length);
            return res;
        }

        /// <summary>
        /// Ignores the next <paramref name="length"/> characters in the line, progressing to
        /// the next value.
        /// </summary>
        public FixedLengthLineReader Skip(int length)
        {
            line = line.Remove(0, length);
            return this;
        }

        /// <summary>
        /// Treats all remaning characters in the current line as a string.
        /// Leading and trailing whitespace is removed.
        /// </summary>
        /// <returns>A string from all remaining characters in the line.</returns>
        public string ReadToEnd()
        {
            return ReadString(line.Length);
        }

        /// <summary>Gets the remaining characters in the current line.</summary>
        /// <value>The remained in the current line.</value>
        public string Current
        {
            get { return line.ToString(); }
        }

        /// <summary>
        /// Reads a primitive from the line.
        /// </summary>
        /// <typeparam name="T">The type of the primitive to try to read.</typeparam>
        /// <param name="length">
        /// The length of the string to try to read the primitive from. The
        /// string will be trimmed of whitespace before the parser attempts to parse it.
        /// </param>
        /// <param name="defaultValue">
        /// A value to use when the string is empty.
        /// </param>
        /// <param name="parser">
        /// Defines a method to use to attempt to parse the value of type
        /// <typeparamref name="T"/>
        /// from a string.
        /// </param>
        /// <returns>The value read from the string.</returns>
        /// <exception cref="FileFormatException">If the input string was not empty, but could not be parsed by <paramref name="parser"/>.</exception>
        public T ReadWithParser<T>(int length, T defaultValue, TryParser<T> parser)
        {
            var input = ReadString(length);
            if (input.Equals(string.Empty))
            {
                return defaultValue;
            }

            T res;
            if (!parser(input, out res))
            {
                throw new FileFormatException(string.Format(
                    "Expected number, but got: '{0}' instead.",
                    input));
            }
            
            return res;
        }

        /// <summary>
        /// Reads an integer from the line.
        /// </summary>
        /// <param name="length">
        /// The length of the string to try to read the integer from. The
        /// string will be trimmed of whitespace before it is parsed.
        /// </param>
        /// <param name="defaultValue">A value to use when the string is empty.</param>
        public int ReadInt(int length, int defaultValue = 0)
        {
            return ReadWithParser(length, defaultValue, int.TryParse);
        }

        // Proper type inference in a declaration context would mean I didn't have to write
        // this wrapper function.
        private static bool TryParseDouble(string input, out double output)
        {
            return double.TryParse(
                input,
                NumberStyles.AllowLeadingWhite |
                NumberStyles.AllowLeadingSign |
                NumberStyles.AllowDecimalPoint,
                CultureInfo.InvariantCulture,
                out output);
        }

        /// <summary>
        /// Reads a double from the line.
        /// </summary>
        /// <param name="length">
        /// The length of the string to try to read the double from. The
        /// string will be trimmed of whitespace before it is parsed.
        /// </param>
        /// <param name="defaultValue">A value to use when the string is empty.</param>
        public double ReadDouble(int length, int defaultValue = 0)
        {
            return ReadWithParser<double>(length, defaultValue, TryParseDouble);
        }
        
        /// <summary>
        /// Throws a <see cref="System.IO.FileFormatException"/> if the input string is empty
        /// or not an exact number of characters in length.
        /// </summary>
        /// <param name="lineType">User-friendly name for this type of line, which is used in exception messages.</param>
        /// <param name="expected">The exact number of characters that the line is meant to be.</param>
        /// <param name="lineNo">The number of this line in the document, used for error description.</param>
        /// <exception cref="System.IO.FileFormatException"></exception>
        public void CheckLength(string lineType, int[] expected, int lineNo)
        {
            if (String.IsNullOrEmpty(this.Input))
            {
                throw new FileFormatException("SDF file did not contain expected line: " + lineType);
            }

            if (!expected.Contains(this.Input.Length))
            {
                throw new FileFormatException(string.Format(
                    "{0} line (line number {3}) in SDF file should be of length {1}, was of length {2}",
                    lineType,
                    expected[0],
                    this.Input.Length,
                    lineNo));
                        
            }
        }
    }
}
