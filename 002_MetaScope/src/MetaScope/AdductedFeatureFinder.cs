/*
 * Identifies a group of adducted features as compounds from a neutral-mass search. Each adduct
 * whose charge fits the first feature turns that feature into candidate compounds. For each
 * candidate, a finder holding only that compound checks that every feature in the group matches it
 * through some adduct. Candidates that pass are yielded lazily with a score, and a compound
 * reachable through several adducts can appear more than once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pritelio.Metabolomics.Search;

namespace MetaScope
{
    public class AdductedFeatureFinder
    {
        private readonly NeutralMassFinder allPossibleCompoundsSearch;
        private readonly IEnumerable<ISearchAdduct> possibleAdducts;
        private readonly RetentionTimeSearchLimit timeLimit;

        public AdductedFeatureFinder(IEnumerable<ISearchAdduct> possibleAdducts, NeutralMassFinder neutralMassFinder, RetentionTimeSearchLimit timeLimit)
        {
            allPossibleCompoundsSearch = neutralMassFinder;
            // The adducts are copied into a list once, because they are enumerated again for every
            // feature searched.
            this.possibleAdducts = possibleAdducts.ToList();
            this.timeLimit = timeLimit;
        }

        public IEnumerable<IAdductedCompoundSearchResult> FindMatches(ISearchableAdductedCompound searchCompound)
        {
            // First throws if the compound has no features, so a group must hold at least one.
            var feature = searchCompound.AdductedFeatures.First();
            foreach(var possibleIdentification in FindPossibles(feature, allPossibleCompoundsSearch))
            {
                // Searching a database of just this candidate, with the same mass range, means
                // each feature can only match this compound.
                var singleCompoundDatabase = new NeutralMassFinder(new [] { possibleIdentification.Item1 }, allPossibleCompoundsSearch.Range);
                var results = searchCompound.AdductedFeatures.Select(f => AdductFor(f, singleCompoundDatabase)).ToList();
                // A null entry means some feature fits no adduct for this candidate, and the
                // candidate is dropped.
                if (results.All(r => r != null))
                {
                    // Neutral mass comes from the first feature: m/z 181.07 at charge 1 with
                    // adduct mass 1.007 gives 180.063.
                    var neutralMass = results.First().Feature.AdductedMz*results.First().Feature.Charge - results.First().AdductMass.Value;

                    yield return new AdductedCompoundSearchResult(searchCompound,
                        possibleIdentification.Item1, results,
                        new SearchScoreCalculator(searchCompound, possibleIdentification.Item1, timeLimit, neutralMass));
                }
            }
        }

        private IAdductSearchResult AdductFor(ISearchableFeature feature, NeutralMassFinder singleCompoundDatabase)
        {
            IAdductSearchResult foundIdentification = null;
            // Only the first matching adduct is kept for each feature.
            var firstMatch = FindPossibles(feature, singleCompoundDatabase).FirstOrDefault();
            if (firstMatch != null)
            {
                foundIdentification = new AdductSearchResult(feature, firstMatch.Item2);
            }

            return foundIdentification;
        }

        IEnumerable<Tuple<IPossibleCompoundIdentification, ISearchAdduct>> FindPossibles(ISearchableFeature feature, NeutralMassFinder finder)
        {
            // Adduct charge is compared by absolute value, so an adduct of charge -1 pairs with a
            // feature of charge 1.
            var adductsWithChargeMatching = possibleAdducts.Where(a => Math.Abs(a.Charge) == feature.Charge);
            foreach(var adduct in adductsWithChargeMatching)
            {
                var mass = feature.NeutralMass(adduct);

                foreach (var compound in finder.Find(mass))
                {
                    yield return new Tuple<IPossibleCompoundIdentification, ISearchAdduct>(compound, adduct);
                }
            }
        }

    }
}
