/*
 * Parses the counts line of a molfile as consecutive 3-character numeric fields, after checking
 * the line against the allowed length of 39. It keeps the atom, bond, atom-list, s-text and
 * property counts, the chirality flag and the trailing version text. Any atom lists or s-text
 * entries cause a NotImplementedException.
 */
namespace MetaScope.Molfile
{
    public class CountsLine
    {
        public readonly int AtomCount;
        public readonly int BondCount;
        public readonly int AtomListCount;
        public readonly int StextEntries;
        public readonly int PropertiesCounts;
        public readonly bool Chirality;
        public readonly string Version;

        public CountsLine(string input, int lineNo)
        {
            var reader = new FixedLengthLineReader(input);
            reader.CheckLength("Counts", new[] { 39 }, lineNo);
            AtomCount = reader.ReadInt(3);
            BondCount = reader.ReadInt(3);
            AtomListCount = reader.ReadInt(3);
            reader.Skip(3);
            Chirality = reader.ReadInt(3) == 1;
            StextEntries = reader.ReadInt(3);
            // Four fields between the s-text count and the property count are read past without
            // being kept.
            reader.Skip(3).Skip(3).Skip(3).Skip(3);
            PropertiesCounts = reader.ReadInt(3);
            Version = reader.ReadToEnd();
            // The checks run only after every field has been read.
            if (AtomListCount > 0)
                throw new System.NotImplementedException("No support for atom lists in SDF files");
            if (StextEntries > 0)
                throw new System.NotImplementedException("No support for s-text entries in SDF files");
        }

    }
}
