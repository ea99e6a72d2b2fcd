/*
 * One S-group of a V2000 molfile, as MPropertyParser fills it from the S-group property lines.
 */
using System.Collections.Generic;

namespace MetaScope.Molfile
{
    /// <summary>
    /// One S-group of a V2000 molfile, filled from its "M  STY", "M  SAL", "M  SDI" and "M  SMT" lines.
    /// </summary>
    public class Sgroup
    {
        /// <summary>Gets the S-group type, e.g. SUP, MUL, SRU.</summary>
        public string Type { get; private set; }

        /// <summary>Gets the (1-based) indexes of the atoms in the S-group.</summary>
        public IList<int> Atoms { get; } = new List<int>();

        /// <summary>Gets the display brackets, each as its coordinates x1 y1 x2 y2.</summary>
        public IList<double[]> Brackets { get; } = new List<double[]>();

        /// <summary>Gets the subscript, e.g. n for a repeating unit.</summary>
        public string Subscript { get; private set; }

        public void ReadType(FixedLengthLineReader reader)
        {
            Type = reader.ReadString(4);
        }

        public void ReadAtoms(FixedLengthLineReader reader)
        {
            var count = reader.ReadInt(3);
            for (int i = 0; i < count; i++)
            {
                Atoms.Add(reader.ReadInt(4));
            }
        }

        public void ReadLine(FixedLengthLineReader reader)
        {
            var coordinates = new double[reader.ReadInt(3)];
            for (int i = 0; i < coordinates.Length; i++)
            {
                coordinates[i] = reader.ReadDouble(10);
            }

            Brackets.Add(coordinates);
        }

        public void ReadSubscript(FixedLengthLineReader reader)
        {
            Subscript = reader.ReadToEnd();
        }
    }
}
