/*
 * Plain stand-ins: the theoretical fragmentation service is an outside program that is not
 * rebuilt here, so the service starts nothing and sets no score; and the path helper that finds
 * such a program beside the plug-in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Pritelio.Metabolomics.Search;

namespace TheoreticalFragmentation
{
    public interface ITheoreticalFragmentationService
    {
        void PerformTheoreticalFragmentation(IAdductedCompoundSearchResult result);
    }

    public class TheoreticalFragmentationService : ITheoreticalFragmentationService, IDisposable
    {
        public TheoreticalFragmentationService(IRecordCompoundSdfs recordCompoundSdfs, FragmentationSearchParameters parameters,
            Func<IEnumerable<IAdductMatchDetails>, IAggregatedMatches> adductAggregator, List<ISearchAdduct> adducts,
            string servicePath, CancellationToken isCanceled)
        {
        }

        /// <summary>Leaves the result as it is: there is no service to score it.</summary>
        public void PerformTheoreticalFragmentation(IAdductedCompoundSearchResult result)
        {
        }

        public void Dispose()
        {
        }
    }
}

namespace WcfLibrary
{
    public static class PathFixup
    {
        public static string RelativeToExecutingAssembly(Assembly assembly, string folder, string file)
        {
            return Path.Combine(Path.GetDirectoryName(assembly.Location), folder, file);
        }
    }
}
