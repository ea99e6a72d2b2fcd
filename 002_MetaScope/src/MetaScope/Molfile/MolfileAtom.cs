using Pritelio.Metabolomics.Search.Compound;

namespace MetaScope.Molfile
{
    /// <summary>
    /// A molfile-format atom.
    /// </summary>
    public class MolfileAtom
    {
        /// <summary>Gets the x-coordinate of the atom.</summary>
        public readonly double X;
        /// <summary>Gets the y-coordinate of the atom.</summary>
        public readonly double Y;
        /// <summary>Gets the z-coordinate of the atom (not used generally).</summary>
        public readonly double Z;
        /// <summary>Gets the atomic symbol of the atom, e.g. N for nitrogen, C for carbon.</summary>
        public readonly string Atom;

        /// <summary>
        /// Gets or sets the charge of the atom.
        /// If 'radical' is 2, or charge is 0, this will be 0.
        /// </summary>
        public int Charge { get; set; }

        /// <summary>Gets or sets the radical of the atom.</summary>
        /// <remarks>
        /// A radical value of 0 means no radical, 1 means singlet, 2 means doublet, 3 means
        /// triplet.
        /// </remarks>
        public int Radical { get; set; }

        /// <summary>Gets or sets the mass difference.</summary>
        public int MassDifference { get; set; }

        /// <summary>Gets the valence of the atom.</summary>
        public readonly int? Valence;
    
        private static int? ChooseValence(int input)
        {
            switch (input)
            {
                case 0: return null;
                case 15: return 0;
                default: return input;
            }
        }

        private MolfileAtom(string input, int lineNo)
        {
            var line = new FixedLengthLineReader(input);
            line.CheckLength("Atom block", new[] { 69, 51 }, lineNo);

            X = line.ReadDouble(10);
            Y = line.ReadDouble(10);
            Z = line.ReadDouble(10);
            Atom = line.ReadString(4);

            // Mass difference, charge as ints ... really? just put '0' when its 0?
            // Seriously?!
            MassDifference = line.ReadInt(2);
            int charge = line.ReadInt(3);

            switch (charge)
            {
                case 0:
                    Charge = 0;
                    Radical = 0;
                    break;
                case 4:
                    Charge = 0;
                    Radical = 2;
                    break;
                default:
                    Charge = 4 - charge;
                    break;
                /* We don't care about these & haven't yet encountered them in use:
                 * 1 = radical, +3
                 * 2 = radical, +2
                 * 3 = radical, +1
                 * 5 = radical, -1
                 * 6 = radical, -2 
                 * 7 = radical, -3
                 */
            }

            line.Skip(3); // Stereo parity
            line.Skip(3).Skip(3); // Hydrogen count, stereo care box

            Valence = ChooseValence(line.ReadInt(3));
            // Nobody ever seems to know what these mean: they've not been used in any .sd-files I've
            // encountered yet, and neither Avogadro nor JME documentation mentions them.
            // Rule: If in doubt, don't implement.
        }

        public static MolfileAtom Parse(string input, int lineNo)
        {
            return new MolfileAtom(input, lineNo);
        }

        public IStructuredAtomModel ToAtom(int index)
        {
            return new StructuredAtomModel(index)
                {
                    X = X,
                    Y = -Y, // Molfile and Atlanta use inverted axes!
                    Z = Z,
                    Symbol = Atom,
                    Charge = Charge,
                    Radical = Radical,
                    MassDifference = MassDifference
                };
        }
    }
}
