using System;
using System.IO;

namespace MetaScope.Molfile
{
    /// <summary>
    /// Wraps a <see cref="StreamReader" /> and keeps track of the line count.
    /// </summary>
    public class LineByLineReader : IDisposable
    {
        private readonly StreamReader reader;

        /// <summary>Gets the number of lines read so far.</summary>
        public int Line { get; private set; }

        public LineByLineReader(string file)
        {
            reader = new StreamReader(file);
            Line = 0;
        }

        public LineByLineReader(Stream stream)
        {
            reader = new StreamReader(stream);
            Line = 0;
        }

        public string ReadLine()
        {
            Line++;
            return reader.ReadLine();
        }

        public bool EndOfStream
        {
            get { return reader.EndOfStream; }
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
