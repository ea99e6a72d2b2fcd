/*
 * Builds a text description of a molecule's structure and hashes it. The description lists each
 * atom's symbol with its hydrogen count, then a colon, then each non-implicit bond. Hashing that
 * text with MD5 and Base64 gives a short key, so structures with the same description get the same
 * key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using Pritelio.Metabolomics.Search.Compound;

namespace MetaScope.Molfile
{
    public static class MolfileHasher
    {
        public static string DescribeMolecule(IList<IStructuredAtomModel> atoms, IList<StructuredBondModel> bonds)
        {
            var builder = new StringBuilder();
            foreach(var atom in atoms)
            {
                builder.Append(atom.Symbol);
                // Hydrogen atoms add no count. Any other atom adds its ImplicitHydrogen value plus
                // its implicit bonds, so a carbon with 3 and none gives "C3".
                var explicitHydrogens = atom.Symbol.Equals("H")
                    ? 0
                    : atom.ImplicitHydrogen + atom.Bonds.OfType<StructuredBondModel>().Count(b => b.IsImplicit);
                if(explicitHydrogens > 0)
                    builder.Append(explicitHydrogens);
            }
            builder.Append(":");
            // For a bond from 0 to 1 with stereo 0 and type 1, the text is "0,1,01;", since stereo
            // and type are written with no separator.
            foreach(var bond in bonds.Where(b => !b.IsImplicit))
            {
                builder.AppendFormat("{0},{1},{2}{3};", bond.Source.OriginalIndex, bond.Destination.OriginalIndex, (int)bond.Stereo, (int)bond.Type);
            }

            return builder.ToString();
        }

        public static string Hash(string text)
        {
            using (var cryptoProvider = MD5.Create())
            {
                var bytes = Encoding.ASCII.GetBytes(text);
                var hashed = cryptoProvider.ComputeHash(bytes);
                // MD5's 16 bytes always encode to 24 Base64 characters, ending in "==".
                return Convert.ToBase64String(hashed);
            }
        }

    }
}
