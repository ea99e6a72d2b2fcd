/*
 * Stands in for the host search library's results: a candidate found for a measured compound
 * through its adducts, with its scores, and what the MS/MS steps take.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pritelio.Metabolomics.Search
{
    /// <summary>
    /// A candidate found for a measured compound is held with its adducts. Its mass error,
    /// retention-time error and score come from a SearchScoreCalculator fixed when the result is
    /// built. FragmentationScore is the only value set afterwards, and Score reads it on every
    /// call, so it should be set before scores are compared.
    /// </summary>
    public interface IAdductSearchResult
    {
        ISearchableFeature Feature { get; }
        ISearchAdduct Adduct { get; }
        double? AdductMass { get; }
    }

    public class AdductSearchResult : IAdductSearchResult
    {
        public AdductSearchResult(ISearchableFeature feature, ISearchAdduct adduct)
        {
            Feature = feature;
            Adduct = adduct;
        }

        public ISearchableFeature Feature { get; }
        public ISearchAdduct Adduct { get; }
        public double? AdductMass => Adduct.Mass;
    }

    public interface IAdductedCompoundSearchResult
    {
        ISearchableAdductedCompound SearchedCompound { get; }
        IPossibleCompoundIdentification Compound { get; }
        IList<IAdductSearchResult> Adducts { get; }
        IList<FormulaAtom> Atoms { get; }
        double MassErrorPpm { get; }
        double? RetentionTimeErrorMinutes { get; }
        double? FragmentationScore { get; set; }
        double Score { get; }
    }

    public class AdductedCompoundSearchResult : IAdductedCompoundSearchResult
    {
        readonly SearchScoreCalculator scoreCalculator;

        public AdductedCompoundSearchResult(ISearchableAdductedCompound searchedCompound, IPossibleCompoundIdentification compound,
            IEnumerable<IAdductSearchResult> adducts, SearchScoreCalculator scoreCalculator)
        {
            SearchedCompound = searchedCompound;
            Compound = compound;
            Adducts = adducts.ToList();
            this.scoreCalculator = scoreCalculator;
        }

        public ISearchableAdductedCompound SearchedCompound { get; }
        public IPossibleCompoundIdentification Compound { get; }
        public IList<IAdductSearchResult> Adducts { get; }
        public IList<FormulaAtom> Atoms => Compound.Atoms;
        public double MassErrorPpm => scoreCalculator.MassErrorPpm;
        public double? RetentionTimeErrorMinutes => scoreCalculator.RetentionTimeErrorMinutes;
        public double? FragmentationScore { get; set; }
        public double Score => scoreCalculator.Score(FragmentationScore);
    }

    public class SearchScoreCalculator
    {
        readonly RetentionTimeSearchLimit timeLimit;
        readonly double measuredMinutes;

        public SearchScoreCalculator(ISearchableAdductedCompound searchedCompound, IPossibleCompoundIdentification compound,
            RetentionTimeSearchLimit timeLimit, double neutralMass)
        {
            this.timeLimit = timeLimit;
            MassErrorPpm = (neutralMass - compound.NeutralMass) / compound.NeutralMass * 1e6;
            if (!searchedCompound.RetentionTime.HasValue || !compound.TheoreticalRetentionTime.HasValue)
                return;
            measuredMinutes = searchedCompound.RetentionTime.Value.TotalMinutes;
            RetentionTimeErrorMinutes = (searchedCompound.RetentionTime.Value - compound.TheoreticalRetentionTime.Value).TotalMinutes;
        }

        public double MassErrorPpm { get; }
        public double? RetentionTimeErrorMinutes { get; }

        /// <summary>
        /// The mean of the parts that are known, each from 0 to 100:
        /// mass 100 / (1 + (ppm error / 5)^2); retention time, where both times are known and the
        /// window is on, 100 x (1 - |error| / window half-width), not below 0; the fragmentation score.
        /// </summary>
        public double Score(double? fragmentationScore)
        {
            var parts = new List<double> { 100 / (1 + Math.Pow(MassErrorPpm / 5, 2)) };
            if (RetentionTimeErrorMinutes.HasValue && timeLimit.Tolerance.Enabled)
                parts.Add(100 * Math.Max(0, 1 - Math.Abs(RetentionTimeErrorMinutes.Value) / timeLimit.Tolerance.HalfWidth(measuredMinutes)));
            if (fragmentationScore.HasValue)
                parts.Add(fragmentationScore.Value);
            return parts.Average();
        }
    }
}
