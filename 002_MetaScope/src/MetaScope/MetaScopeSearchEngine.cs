/*
 * Runs a compound search as a dataflow pipeline. Each compound is posted into a mass-based search
 * stage, and its results are kept only if they have no atoms or only element atoms, and fall
 * inside both the retention time window and the CCS window. MetabolomicsSearchDataFlow then chains
 * theoretical fragmentation, MS/MS database matching and progress tracking stages, and the last
 * stage is drained into a list. A fragmentation service is created for each search from the static
 * service folder and executable name, and it is disposed only after the pipeline has been drained.
 * The service folder is shared by every engine and is read when each search starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks.Dataflow;
using Extensions.SharedComponents;
using Pritelio.Darlington.Parser;
using Pritelio.Metabolomics.Search;
using TheoreticalFragmentation;
using WcfLibrary;

namespace MetaScope
{
    public class MetaScopeSearchEngine
    {
        private const string serviceExe = "WcfFragmentationService.exe";
        /// <summary>
        /// Static, so one value applies to every engine. It is combined with the executing assembly
        /// and the executable name to locate the fragmentation service.
        /// </summary>
        private static string serviceFolder = "";
        private readonly CcsSearchLimit ccsRange;
        private readonly List<ISearchAdduct> adducts;
        private readonly MetabolomicsSearchEngine metabolomicsSearchEngine;
        private readonly RetentionTimeSearchLimit timeRange;

        public MetaScopeSearchEngine(IEnumerable<IPossibleCompoundIdentification> possibleCompounds, Lazy<List<ICompoundSupplement>> compoundSupplements, IEnumerable<ISearchAdduct> possibleAdducts, IRange neutralMassWindow, RetentionTimeSearchLimit timeRange, CcsSearchLimit ccsRange)
        {
            // Materialises the adducts once, so the mass search engine built here and each later
            // fragmentation service get the same list, and a lazy sequence is not enumerated more
            // than once.
            adducts = new List<ISearchAdduct>(possibleAdducts);
            this.timeRange = timeRange;
            this.ccsRange = ccsRange;
            metabolomicsSearchEngine = new MetabolomicsSearchEngine(possibleCompounds, compoundSupplements, adducts, neutralMassWindow, timeRange, ccsRange);
        }

        public static string ServiceFolder
        {
            get { return serviceFolder; }
            set { serviceFolder = value; }
        }


        public IEnumerable<IAdductedCompoundSearchResult> PerformSearch(ISearchableAdductedCompound[] compoundsToSearch, CancellationToken cancellationToken, IRecordCompoundSdfs recordCompoundSdfs, FragmentationSearchParameters fragmentationSearchParameters, IProgress progress, Func<IEnumerable<IAdductMatchDetails>, IAggregatedMatches> adductAggregator, SearchProgressTracker searchProgressTracker)
        {
            var totalCompounds = compoundsToSearch.Length;
            var results = new List<IAdductedCompoundSearchResult>();
            using (
                var fragmentationService = new TheoreticalFragmentationService(recordCompoundSdfs,
                    fragmentationSearchParameters,
                    adductAggregator,
                    adducts,
                    PathFixup.RelativeToExecutingAssembly(Assembly.GetExecutingAssembly(), serviceFolder, serviceExe),
                    cancellationToken))
            {
                // A result with null Atoms passes the first filter. A result with any atom whose
                // IsElement is false is dropped before the time and CCS checks run.
                var searchedResults =
                    MetabolomicsSearchDataFlow.Create(
                        x =>
                            metabolomicsSearchEngine.PerformMassBasedSearch(x, searchProgressTracker)
                                .Where(
                                    r =>
                                        r.Atoms == null
                                        || r.Atoms.All(
                                            atom => atom
                                                .IsElement))
                                .Where(
                                    r =>
                                         timeRange.IsInWindow(r))
                                .Where(
                                    r =>
                                        ccsRange.IsInWindow(r))
                                .ToList(),
                        cancellationToken);

                var fragmentedResults = MetabolomicsSearchDataFlow.AddTheoreticalFragmentation(searchedResults, searchResults => PerformTheoreticalFragmentation(searchResults, fragmentationService), fragmentationSearchParameters, cancellationToken);
                var msmsDatabaseMatchResults =
                    MetabolomicsSearchDataFlow.AddMsmsDatabaseMatching(fragmentedResults, searchResults =>
                        metabolomicsSearchEngine.PerformMsmsDatabaseSearch(searchResults, fragmentationSearchParameters, cancellationToken, adductAggregator),
                        fragmentationSearchParameters,
                        cancellationToken);
                var trackingResults = MetabolomicsSearchDataFlow.AddProgressTracking(msmsDatabaseMatchResults, progress, totalCompounds, cancellationToken, searchProgressTracker);
                // Complete follows the last Post so that completion can flow down the chain to the
                // tracking stage that the drain below waits on.
                foreach (var compoundToSearch in compoundsToSearch)
                {
                    searchedResults.Post(compoundToSearch);
                }
                searchedResults.Complete();
                // Each pipeline output is a batch of results. SelectMany flattens the batches, and
                // ToEnumerable blocks until the tracking stage completes, all inside the using
                // block, so the fragmentation service stays alive until the last batch.
                results.AddRange(trackingResults.AsObservable().SelectMany(x => x).ToEnumerable());
            }

            // Checked after the drain so that a cancelled search throws instead of returning
            // whatever results were gathered.
            cancellationToken.ThrowIfCancellationRequested();
            return results;
        }

        /// <summary>
        /// Passes each result in turn to the shared service. Nothing is returned, so this stage
        /// relies on the service acting on each result it is given.
        /// </summary>
        private static void PerformTheoreticalFragmentation(IEnumerable<IAdductedCompoundSearchResult> adductedCompoundSearchResults,
            ITheoreticalFragmentationService fragmentationService)
        {
            foreach (var adductedCompoundSearchResult in adductedCompoundSearchResults)
            {
                fragmentationService.PerformTheoreticalFragmentation(adductedCompoundSearchResult);
            }
        }
    }
}
