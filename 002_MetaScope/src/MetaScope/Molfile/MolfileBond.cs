using System.Collections.Generic;
using Pritelio.Metabolomics.Search.Compound;

namespace MetaScope.Molfile
{
    /// <summary>
    /// A molfile-format (V2000) bond.
    /// </summary>
    public class MolfileBond
    {
        /// <summary>Gets the source (1-based) index of the source and destination atoms in the molecule to which
        /// this bond refers.</summary>
        public readonly int SourceAtom;

        /// <summary>Gets the destination (1-based) index of the source and destination atoms in the molecule to which
        /// this bond refers.</summary>
        public readonly int DestinationAtom;

        /// <summary>Gets or sets the <see cref="BondType" /> of the bond.</summary>
        public BondType Type { get; private set; }

        /// <summary>Gets or sets the stereochemistry of the bond.</summary>
        public BondStereo Stereo { get; private set; }

        public int? Zze { get; set; }

        private MolfileBond(string input, int lineNo)
        {
            var line = new FixedLengthLineReader(input);
            line.CheckLength("Bonds block", new[] {7 * 3, 4 * 3}, lineNo);
            SourceAtom = line.ReadInt(3);
            DestinationAtom = line.ReadInt(3);
            Type = (BondType) line.ReadInt(3);

            // Sometimes other stuff goes here but we don't care about it.
            Stereo = (BondStereo) line.ReadInt(3);

            Zze = null;
        }

        public static MolfileBond Parse(string input, int lineNo)
        {
            return new MolfileBond(input, lineNo);
        }

        public IStructuredBondModel ToBond(IList<IStructuredAtomModel> atoms)
        {
            var res = new StructuredBondModel
                {
                    Source = atoms[SourceAtom - 1],
                    Destination = atoms[DestinationAtom - 1],
                    Stereo = Stereo,
                    Type = Type,
                    Zze = Zze
                };

            res.Source.Bonds.Add(res);
            res.Destination.Bonds.Add(res);
            return res;
        }
    }
}
