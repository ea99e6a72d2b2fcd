/*
 * Stands in for the host search library's candidate compound: what a compound database gives for
 * one compound, its formula's atoms and monoisotopic mass, and the CCS values by adduct.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Pritelio.Metabolomics.Search
{
    public interface IPossibleCompoundIdentification
    {
        string CompoundId { get; }
        string IdFieldName { get; }
        double NeutralMass { get; }
        TimeSpan? TheoreticalRetentionTime { get; }
        CcsLookup TheoreticalCcsLookup { get; }
        string Description { get; }
        string URL { get; }
        string Formula { get; }
        /// <summary>The formula's symbols; null where there is no formula.</summary>
        IList<FormulaAtom> Atoms { get; }
    }

    public class PossibleCompoundIdentification : IPossibleCompoundIdentification
    {
        static readonly Regex symbolCount = new Regex(@"([A-Z][a-z]*)(\d*)");

        public PossibleCompoundIdentification(string formula)
        {
            Formula = formula;
            TheoreticalCcsLookup = CcsLookup.None;
            if (string.IsNullOrEmpty(formula))
                return;
            Atoms = symbolCount.Matches(formula).Cast<Match>()
                .Select(m => new FormulaAtom(m.Groups[1].Value, m.Groups[2].Value.Length == 0 ? 1 : int.Parse(m.Groups[2].Value)))
                .ToList();
            // A symbol that is no element has no mass, so neither has the formula.
            NeutralMass = Atoms.Sum(a => a.IsElement ? Element.FromSymbol(a.Symbol).MonoisotopicMass * a.Count : double.NaN);
        }

        public string CompoundId { get; set; }
        public string IdFieldName { get; set; }
        public double NeutralMass { get; set; }
        public TimeSpan? TheoreticalRetentionTime { get; set; }
        public CcsLookup TheoreticalCcsLookup { get; set; }
        public string Description { get; set; }
        public string URL { get; set; }
        public string Formula { get; }
        public IList<FormulaAtom> Atoms { get; }
    }

    public class FormulaAtom
    {
        public FormulaAtom(string symbol, int count)
        {
            Symbol = symbol;
            Count = count;
        }

        public string Symbol { get; }
        public int Count { get; }
        public bool IsElement => Element.FromSymbol(Symbol) != null;
    }

    /// <summary>A compound's theoretical CCS (A^2), for every adduct or by adduct name.</summary>
    public class CcsLookup
    {
        public static readonly CcsLookup None = new CcsLookup(null, new Dictionary<string, double>());
        readonly double? forEveryAdduct;
        readonly IDictionary<string, double> byAdductName;

        public CcsLookup(double? forEveryAdduct, IDictionary<string, double> byAdductName)
        {
            this.forEveryAdduct = forEveryAdduct;
            this.byAdductName = byAdductName;
        }

        public double? For(string adductName)
        {
            return byAdductName.TryGetValue(adductName, out var ccs) ? ccs : forEveryAdduct;
        }
    }

    /// <summary>The compounds whose neutral mass lies within a range around a searched mass.</summary>
    public class NeutralMassFinder
    {
        readonly IPossibleCompoundIdentification[] byMass;
        readonly double[] masses;

        public NeutralMassFinder(IEnumerable<IPossibleCompoundIdentification> compounds, IRange range)
        {
            Range = range;
            byMass = compounds.OrderBy(c => c.NeutralMass).ToArray();
            masses = byMass.Select(c => c.NeutralMass).ToArray();
        }

        public IRange Range { get; }

        public IEnumerable<IPossibleCompoundIdentification> Find(double mass)
        {
            var halfWidth = Range.HalfWidth(mass);
            var first = Array.BinarySearch(masses, mass - halfWidth);
            first = first < 0 ? ~first : first;
            while (first > 0 && masses[first - 1] >= mass - halfWidth)
                first--;
            for (var i = first; i < masses.Length && masses[i] <= mass + halfWidth; i++)
                yield return byMass[i];
        }
    }
}
