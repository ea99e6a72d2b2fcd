/*
 * View model behind the metabolomics search plugin. It holds the search profiles view model and
 * exposes a search command that is enabled only while a profile is selected. DoSearch saves a
 * settings flag on the UI thread, replaces the cancellation source, and opens a database reader
 * chosen by file extension. It then loads optional additional properties, builds a
 * MetaScopeSearchEngine, asks the user about any database problems on the UI thread, and finally
 * runs the search. OnCancelSearch cancels the token taken by the latest DoSearch, and the parent
 * window is kept in step with the profiles view model.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Extensions.SharedComponents;
using Extensions.SharedFiles;
using Pritelio.Atlanta;
using Pritelio.Atlanta.MVVM;
using Pritelio.Atlanta.Readers;
using Pritelio.Darlington.Parser;
using Pritelio.Metabolomics.Search;
using ReactiveUI;

namespace MetaScope
{
    public class MetaScopeViewModel : BindableObject, IMetabolomicsViewModel
    {
        /// <summary>
        /// Static, so settings are upgraded at most once per process, however many view models are
        /// created.
        /// </summary>
        private static bool hasUpgraded;
        private CancellationTokenSource cancellationTokenSource;
        private Window parent;
        private readonly SearchProfilesViewModel searchProfilesViewModel;
        private readonly IObservable<Unit> searchProfileChanged;

        public MetaScopeViewModel()
        {
            // Created up front so that OnCancelSearch always has a source to cancel, even before
            // the first search.
            cancellationTokenSource = new CancellationTokenSource();
            UpgradeSettings();
            SearchCommand = new SearchCommand(this, _ => CanPerformSearch);
            searchProfilesViewModel = new SearchProfilesViewModel(
                new SearchProfilesPersister<MetaScopeSearchProfile>("MetaScopeSearchProfiles.xml", new MetaScopeSerializer()),
                new DialogShower())
            {
                Parent = Parent
            };
            // Emits Unit when the selected profile changes, so subscribers learn of a change
            // without receiving the profile itself.
            searchProfileChanged = searchProfilesViewModel.WhenAny(vm => vm.SelectedSearchProfile, change => Unit.Default);
        }

        public static void UpgradeSettings()
        {
            if (!hasUpgraded)
            {
                hasUpgraded = true;
                // A ConfigurationException from Upgrade is swallowed, so the settings are still
                // saved when the upgrade fails.
                try
                {
                    Properties.Settings.Default.Upgrade();
                }
                catch (ConfigurationException)
                {
                }
                Properties.Settings.Default.Save();
            }
        }
        
        public ICommand TaggingFaqCommand
        {
            // A new command is built on every read. It opens the plugin's link keyed "TaggingFaq".
            get { return new RelayCommand(_ => WebLink.Open<MetaScopePlugin>("TaggingFaq")); }
        }

        public IEnumerable<ISearchAdduct> PossibleAdducts { get; set; }

        public IMetabolomicsSearchDescription CurrentSearchProfile
        {
            get
            {
                // Wraps the selected profile in a new description on every read, or returns null
                // when no profile is selected.
                return SearchProfilesViewModel.SelectedSearchProfile == null
                    ? null
                    : new MetascopeSearchDescription(SearchProfilesViewModel.SelectedSearchProfile);
            }
        }

        public IEnumerable<ISearchableAdductedCompound> SearchableCompounds { get; set; }

        public Action<IEnumerable<IAdductedCompoundSearchResult>> SearchResultsImported { get; set; }

        public Func<Exception, string, string, MessageBoxButtons, MessageBoxIcon, MessageBoxDefaultButton, DialogResult> ShowExceptionFeedbackMessageBox { get; set; }

        public Window Parent
        {
            get { return parent; }
            set
            {
                parent = value;
                searchProfilesViewModel.Parent = parent;
            }
        }

        /// <summary>
        /// The value is stored on the profiles view model and is also passed to CcsSearchLimit when
        /// a search engine is prepared.
        /// </summary>
        public bool HasDriftTimeData
        {
            get { return searchProfilesViewModel.HasDriftTimeData; }
            set
            {
                searchProfilesViewModel.HasDriftTimeData = value;
                RaisePropertyChanged(() => HasDriftTimeData);
            }
        }

        public SearchCommand SearchCommand { get; private set; }

        public SearchProfilesViewModel SearchProfilesViewModel
        {
            get { return searchProfilesViewModel; }
        }

        /// <summary>
        /// Acts as the can-execute check for SearchCommand.
        /// </summary>
        private bool CanPerformSearch
        {
            get { return SearchProfilesViewModel.SelectedSearchProfile != null; }
        }

        public int IonizationMode { get; set; }
        public Func<string> GetDongleNumber { get; set; }
        public Func<IEnumerable<IAdductMatchDetails>, IAggregatedMatches> AdductAggregator { get; set; }
        public IRecordPluginUsageData UsageDataRecorder { get; set; }

        public ICollection<IAdductedCompoundSearchResult> DoSearch(ISearchableAdductedCompound[] compoundsToSearch, IProgress progress,
            Dispatcher uiDispatcher, ICollection<XAttribute> experienceTrackingAttributes,
            SearchProgressTracker searchProgressTracker)
        {
            // Invoke runs synchronously, so the flag is set and saved on the UI thread before the
            // search continues on the calling thread.
            uiDispatcher.Invoke(new Action(() =>
            {
                Properties.Settings.Default.InvariantCulture = true;
                Properties.Settings.Default.Save();
            }));
            // Each search gets a fresh source, so a cancel reaches only the search that is
            // currently running.
            var currentCancellationToken = ResetAndGetNewCancellationToken();
            progress.Title = "Searching for identifications... (loading database file)";
            var profile = searchProfilesViewModel.SelectedSearchProfile;
            var recordCompoundSdfs = new RecordCompoundSdfs();
            // The reader is disposed when the using block ends, after ToArray has forced the whole
            // search.
            using (var reader = SelectReader(profile, recordCompoundSdfs))
            {
                var compoundAdditionalProperties = GetCompoundAdditionalProperties(profile, currentCancellationToken);
                var searchEngine = PrepareSearchEngine(reader, compoundAdditionalProperties, profile, currentCancellationToken);
                // Checked after the database and supplements are set up and before any problems
                // dialog, so a cancelled load shows no dialog.
                currentCancellationToken.ThrowIfCancellationRequested();
                HandleDatabaseFileProblems(reader, profile, uiDispatcher);
                return searchEngine.PerformSearch(compoundsToSearch, currentCancellationToken, recordCompoundSdfs,
                    profile.GetFragmentationSearchParameters(IonizationMode), progress, AdductAggregator, searchProgressTracker).ToArray();
            }
        }

        private MetaScopeSearchEngine PrepareSearchEngine(ICompoundDatabaseReader reader, CompoundAdditionalProperties compoundAdditionalProperties,
            MetaScopeSearchProfile profile, CancellationToken cancellationToken)
        {
            // The flag is true only when retention time tolerance is enabled and the additional
            // properties have no retention time column. For example, enabled with no column gives
            // true, and disabled gives false.
            var possibleCompounds = reader.Compounds(compoundAdditionalProperties,
                profile.RetentionTimeTolerance.Enabled && !compoundAdditionalProperties.HasRetentionTimeColumn, cancellationToken);
            // The supplement file is read only when the list is first needed. Only entries that
            // MspEntryValidator accepts are kept, and the read observes the search's cancellation
            // token.
            var compoundSupplements = new Lazy<List<ICompoundSupplement>>(() =>
            {
                var mspReader = new MspReader(profile.SupplementDatabasePath);
                //Find valid supplements
                return mspReader.ReadFragments(cancellationToken)
                    .Where(x => new MspEntryValidator(x).IsValid)
                    .Cast<ICompoundSupplement>()
                    .ToList();
            });
            return new MetaScopeSearchEngine(possibleCompounds, compoundSupplements, PossibleAdducts, profile.MassTolerance.Range,
                new RetentionTimeSearchLimit(profile.RetentionTimeTolerance), new CcsSearchLimit(profile.CcsTolerance, HasDriftTimeData));
        }

        private void HandleDatabaseFileProblems(ICompoundDatabaseReader reader, MetaScopeSearchProfile profile, Dispatcher uiDispatcher)
        {
            // This stays null if the dialog closes without a result.
            bool? dialogResult = null;
            if (reader.Problems.Any())
            {
                uiDispatcher.Invoke(new Action(() =>
                {
                    var databaseFileProblemsView = new DatabaseFileProblemsView { DataContext = new DatabaseFileProblemsViewModel(profile.Database) };
                    // The dialog is owned by the progress view when one exists, and by the parent
                    // window otherwise.
                    dialogResult = databaseFileProblemsView.ShowDialog(SearchCommand.ProgressView ?? parent);
                }));
                // Both null and false cancel the search, and only true continues. For example,
                // closing the dialog gives null, and the negation lifts to null, so the ?? yields
                // true and OperationCanceledException is thrown.
                if (!dialogResult ?? true)
                {
                    throw new OperationCanceledException();
                }
            }
        }

        private static CompoundAdditionalProperties GetCompoundAdditionalProperties(MetaScopeSearchProfile profile, CancellationToken cancellationToken)
        {
            // Any source other than Supplemental yields blank properties, and no file is opened.
            if (profile.AdditionalPropertiesSource != AdditionalPropertiesSource.Supplemental)
                return CompoundAdditionalProperties.CreateBlank();
            // FileShare.ReadWrite lets the file be opened even while another process has it open
            // for writing.
            return new AdditionalPropertiesFileReader(
                new ResettableStreamReader(new FileStream(profile.AdditionalPropertiesPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))).Read(cancellationToken);
        }

        private CancellationToken ResetAndGetNewCancellationToken()
        {
            cancellationTokenSource = new CancellationTokenSource();
            return cancellationTokenSource.Token;
        }

        private static ICompoundDatabaseReader SelectReader(MetaScopeSearchProfile profile, IRecordCompoundSdfs recordCompoundSdfs)
        {
            // The extension comes from profile.Database and is lower-cased, so ".SDF" also selects
            // the SD file reader. Any other extension, including none, falls to the Excel reader.
            // Both readers open profile.DatabasePath.
            var extension = new FileInfo(profile.Database).Extension.ToLowerInvariant();
            switch (extension)
            {
                case ".sdf":
                    return new SdFileReaderAdapter(new SdFileReader(File.OpenRead(profile.DatabasePath), profile.ParsingRules, recordCompoundSdfs));
                default:
                    return new ExcelCompoundDatabaseReader(profile.DatabasePath);
            }
        }

        public void OnCancelSearch()
        {
            // This cancels whichever source is current. A cancel made before any search affects
            // only the constructor's source, which the next DoSearch replaces.
            cancellationTokenSource.Cancel();
        }

        public IObservable<object> FilterChanged { get; set; }

        public Window CreateProgressView(MetabolomicsProgressViewModel progressViewModel)
        {
            return new ProgressView(progressViewModel);
        }

        public IObservable<Unit> SearchProfileChanged
        {
            get { return searchProfileChanged; }
        }
    }
}
