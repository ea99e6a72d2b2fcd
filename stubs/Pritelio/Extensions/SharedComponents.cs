/*
 * Stands in for the components that the host's search plug-ins share: the plug-in's view model
 * contract, progress, the kept search profiles, and the dataflow that a search runs through.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Xml.Linq;
using Pritelio.Atlanta.Extensions;
using Pritelio.Atlanta.MVVM;
using Pritelio.Metabolomics.Search;
using Results = System.Collections.Generic.List<Pritelio.Metabolomics.Search.IAdductedCompoundSearchResult>;

namespace Extensions.SharedComponents
{
    /// <summary>What the host sets and reads on a search plug-in's view model.</summary>
    public interface IMetabolomicsViewModel
    {
        Window Parent { get; set; }
        IEnumerable<ISearchAdduct> PossibleAdducts { get; set; }
        IEnumerable<ISearchableAdductedCompound> SearchableCompounds { get; set; }
        int IonizationMode { get; set; }
        bool HasDriftTimeData { get; set; }
        Func<IEnumerable<IAdductMatchDetails>, IAggregatedMatches> AdductAggregator { get; set; }
        Action<IEnumerable<IAdductedCompoundSearchResult>> SearchResultsImported { get; set; }
        Func<Exception, string, string, MessageBoxButtons, MessageBoxIcon, MessageBoxDefaultButton, DialogResult> ShowExceptionFeedbackMessageBox { get; set; }
        IMetabolomicsSearchDescription CurrentSearchProfile { get; }
    }

    /// <summary>What the host shows of the chosen search.</summary>
    public interface IMetabolomicsSearchDescription
    {
        string Name { get; }
        IDictionary<string, string> Properties { get; }
    }

    public interface IProgress
    {
        string Title { get; set; }
        /// <summary>Percent done.</summary>
        double Progress { get; set; }
    }

    public interface IRecordPluginUsageData
    {
    }

    public class SearchProgressTracker
    {
        int compoundsSearched;
        int candidatesFound;

        public int CompoundsSearched => compoundsSearched;
        public int CandidatesFound => candidatesFound;

        public int CompoundSearched() => Interlocked.Increment(ref compoundsSearched);

        public void CandidatesAdded(int count) => Interlocked.Add(ref candidatesFound, count);
    }

    public interface IEverlastingProgressViewModel
    {
        event EventHandler Finished;
        Dispatcher UiDispatcher { get; set; }
        void StartProcess();
        void StopProcess();
    }

    /// <summary>Runs a process off the UI thread, shows how far it is, and says on the UI thread when it has finished.</summary>
    public class MetabolomicsProgressViewModel : BindableObject, IEverlastingProgressViewModel, IProgress
    {
        readonly Action process;
        readonly Action stop;
        string title;
        double progress;

        public MetabolomicsProgressViewModel(Action process, Action stop)
        {
            this.process = process;
            this.stop = stop;
        }

        public event EventHandler Finished;
        public Dispatcher UiDispatcher { get; set; }

        public string Title
        {
            get => title;
            set { title = value; RaisePropertyChanged(() => Title); }
        }

        public double Progress
        {
            get => progress;
            set { progress = value; RaisePropertyChanged(() => Progress); }
        }

        public void StartProcess()
        {
            Task.Run(process).ContinueWith(_ => UiDispatcher.BeginInvoke(new Action(() => Finished.Raise(this))));
        }

        public void StopProcess() => stop();
    }

    public interface ISearchProfileSerializer<T>
    {
        XElement Serialize(T profile);
        T Deserialize(XElement element);
    }

    /// <summary>The profiles as one XML file in the user's application-data folder (a rooted name is taken as it is).</summary>
    public class SearchProfilesPersister<T>
    {
        readonly string path;
        readonly ISearchProfileSerializer<T> serializer;

        public SearchProfilesPersister(string fileName, ISearchProfileSerializer<T> serializer)
        {
            path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), fileName);
            this.serializer = serializer;
        }

        public List<T> Load()
        {
            return File.Exists(path) ? XDocument.Load(path).Root.Elements().Select(serializer.Deserialize).ToList() : new List<T>();
        }

        public void Save(IEnumerable<T> profiles)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            new XDocument(new XElement("SearchProfiles", profiles.Select(serializer.Serialize))).Save(path);
        }
    }

    /// <summary>
    /// A search as TPL Dataflow blocks, linked with completion propagated: the search of each
    /// compound, then each MS/MS step where its parameter flag is set, then progress tracking.
    /// </summary>
    public static class MetabolomicsSearchDataFlow
    {
        static readonly DataflowLinkOptions propagateCompletion = new DataflowLinkOptions { PropagateCompletion = true };

        public static TransformBlock<ISearchableAdductedCompound, Results> Create(Func<ISearchableAdductedCompound, Results> search, CancellationToken isCanceled)
        {
            return new TransformBlock<ISearchableAdductedCompound, Results>(search,
                new ExecutionDataflowBlockOptions { CancellationToken = isCanceled, MaxDegreeOfParallelism = Environment.ProcessorCount });
        }

        public static ISourceBlock<Results> AddTheoreticalFragmentation(ISourceBlock<Results> source, Action<Results> fragmentation,
            FragmentationSearchParameters parameters, CancellationToken isCanceled)
        {
            return Then(source, fragmentation, parameters.PerformTheoreticalFragmentation, isCanceled);
        }

        public static ISourceBlock<Results> AddMsmsDatabaseMatching(ISourceBlock<Results> source, Action<Results> matching,
            FragmentationSearchParameters parameters, CancellationToken isCanceled)
        {
            return Then(source, matching, parameters.PerformDatabaseSearch, isCanceled);
        }

        public static ISourceBlock<Results> AddProgressTracking(ISourceBlock<Results> source, IProgress progress, int totalCompounds,
            CancellationToken isCanceled, SearchProgressTracker searchProgressTracker)
        {
            return Then(source, _ => progress.Progress = 100.0 * searchProgressTracker.CompoundSearched() / totalCompounds, true, isCanceled);
        }

        static ISourceBlock<Results> Then(ISourceBlock<Results> source, Action<Results> action, bool acts, CancellationToken isCanceled)
        {
            var block = new TransformBlock<Results, Results>(results =>
            {
                if (acts)
                    action(results);
                return results;
            }, new ExecutionDataflowBlockOptions { CancellationToken = isCanceled });
            source.LinkTo(block, propagateCompletion);
            return block;
        }
    }
}
