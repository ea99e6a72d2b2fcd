/*
 * The search of one measured compound: candidates by neutral mass over the adducts
 * (AdductedFeatureFinder), and the MS/MS scoring of candidates against the reference spectra of
 * the supplement database, which is read only when that step runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Extensions.SharedComponents;
using Pritelio.Metabolomics.Search;

namespace MetaScope
{
    public class MetabolomicsSearchEngine
    {
        private readonly AdductedFeatureFinder featureFinder;
        private readonly Lazy<List<ICompoundSupplement>> compoundSupplements;

        public MetabolomicsSearchEngine(IEnumerable<IPossibleCompoundIdentification> possibleCompounds, Lazy<List<ICompoundSupplement>> compoundSupplements,
            List<ISearchAdduct> possibleAdducts, IRange neutralMassWindow, RetentionTimeSearchLimit timeRange, CcsSearchLimit ccsRange)
        {
            featureFinder = new AdductedFeatureFinder(possibleAdducts, new NeutralMassFinder(possibleCompounds, neutralMassWindow), timeRange);
            this.compoundSupplements = compoundSupplements;
        }

        public IEnumerable<IAdductedCompoundSearchResult> PerformMassBasedSearch(ISearchableAdductedCompound compound, SearchProgressTracker searchProgressTracker)
        {
            var results = featureFinder.FindMatches(compound).ToList();
            searchProgressTracker.CandidatesAdded(results.Count);
            return results;
        }

        /// <summary>
        /// Gives each candidate that has reference spectra (an entry whose name is the candidate's id
        /// or description, ignoring case) a fragmentation score: per adduct the best entry's score
        /// against that adduct's measured fragments, aggregated by the host.
        /// </summary>
        public void PerformMsmsDatabaseSearch(IEnumerable<IAdductedCompoundSearchResult> results, FragmentationSearchParameters fragmentationSearchParameters,
            CancellationToken cancellationToken, Func<IEnumerable<IAdductMatchDetails>, IAggregatedMatches> adductAggregator)
        {
            foreach (var result in results)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var entries = compoundSupplements.Value.Where(s => IsNameOf(s.Name, result.Compound)).ToList();
                if (entries.Count == 0)
                    continue;
                var matches = result.Adducts
                    .Select(a => new AdductMatchDetails(a.Adduct, entries.Max(e => FragmentScore(e, a.Feature, fragmentationSearchParameters.FragmentRange))))
                    .ToList();
                result.FragmentationScore = adductAggregator(matches).FragmentationScore;
            }
        }

        private static bool IsNameOf(string name, IPossibleCompoundIdentification compound)
        {
            return string.Equals(name, compound.CompoundId, StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, compound.Description, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 100 x the share of the reference intensity whose peaks have a measured fragment within the fragment tolerance.
        /// </summary>
        private static double FragmentScore(ICompoundSupplement entry, ISearchableFeature feature, IRange fragmentRange)
        {
            var matched = entry.Peaks
                .Where(peak => feature.Fragments.Any(fragment => fragmentRange.Includes(peak.Mz, fragment.Mz)))
                .Sum(peak => peak.Intensity);
            return 100 * matched / entry.Peaks.Sum(peak => peak.Intensity);
        }
    }
}
