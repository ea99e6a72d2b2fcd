/*
 * Stands in for the host search library's structure model: atoms and bonds of a molfile, with the
 * implicit hydrogens that an atom's usual valence leaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pritelio.Metabolomics.Search.Compound
{
    /// <summary>V2000 bond type codes.</summary>
    public enum BondType
    {
        Single = 1, Double = 2, Triple = 3, Aromatic = 4, SingleOrDouble = 5, SingleOrAromatic = 6, DoubleOrAromatic = 7, Any = 8
    }

    /// <summary>V2000 bond stereo codes.</summary>
    public enum BondStereo
    {
        None = 0, Up = 1, CisOrTrans = 3, Either = 4, Down = 6
    }

    public interface IStructuredBondModel
    {
        IStructuredAtomModel Source { get; }
        IStructuredAtomModel Destination { get; }
        BondType Type { get; }
        BondStereo Stereo { get; }
        int? Zze { get; }
        bool IsImplicit { get; }
    }

    public class StructuredBondModel : IStructuredBondModel
    {
        public IStructuredAtomModel Source { get; set; }
        public IStructuredAtomModel Destination { get; set; }
        public BondType Type { get; set; }
        public BondStereo Stereo { get; set; }
        public int? Zze { get; set; }
        public bool IsImplicit { get; set; }
    }

    public interface IStructuredAtomModel
    {
        double X { get; }
        double Y { get; }
        double Z { get; }
        string Symbol { get; }
        int Charge { get; }
        int Radical { get; }
        int MassDifference { get; }
        int OriginalIndex { get; }
        IList<IStructuredBondModel> Bonds { get; }
        int ImplicitHydrogen { get; }
    }

    public class StructuredAtomModel : IStructuredAtomModel
    {
        // Elements that take a positive charge as one bond more (NH4+, H3O+) and a negative one as one less.
        static readonly HashSet<string> chargeRaisesValence = new HashSet<string> { "N", "P", "As", "O", "S", "Se", "F", "Cl", "Br", "I" };

        public StructuredAtomModel(int originalIndex)
        {
            OriginalIndex = originalIndex;
            Bonds = new List<IStructuredBondModel>();
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public string Symbol { get; set; }
        public int Charge { get; set; }
        public int Radical { get; set; }
        public int MassDifference { get; set; }
        public int OriginalIndex { get; }
        public IList<IStructuredBondModel> Bonds { get; }

        /// <summary>The usual valence, less the bond orders (aromatic 1.5), charge and radical considered, never below 0.</summary>
        public int ImplicitHydrogen
        {
            get
            {
                var element = Element.FromSymbol(Symbol);
                if (element == null)
                    return 0;
                var valence = element.Valence + (chargeRaisesValence.Contains(Symbol) ? Charge : -Math.Abs(Charge));
                valence -= Radical == 2 ? 1 : Radical == 0 ? 0 : 2;
                var bondOrders = Bonds.Sum(b => b.Type == BondType.Aromatic ? 1.5 : b.Type <= BondType.Triple ? (int) b.Type : 1);
                return Math.Max(0, valence - (int) Math.Ceiling(bondOrders));
            }
        }
    }
}
