/*
 * Wraps a failure met while reading an SD file, reporting the count of lines read so far, which is
 * the line last read, and keeping the original as the inner exception.
 */
using System;

namespace MetaScope.Molfile
{
    public class SdFileException : Exception
    {
        /// <summary>
        /// Gets the line where the error ocurred.
        /// </summary>
        public int LineNumber { get; private set; }

        public SdFileException(Exception exception, LineByLineReader reader)
            : base(string.Format(
                "Could not read file - there was an error on line {0}.{2}{1}",
                reader.Line,
                exception.Message,
                Environment.NewLine),
                   exception)
        {
            LineNumber = reader.Line;
        }
    }
}
