/*
 * Edits a MetaScope search profile: the constructor copies each setting of the given profile into
 * editable properties and child view models, and CreateProfile builds a new profile from their
 * current values. Reactive subscriptions set up in the constructor keep the settings consistent.
 * Picking a database file switches the parsing rule list between SDF formatters and the single
 * Excel entry. The parsing rules decide whether an MS/MS search type other than None may stay, and
 * the MS/MS type and properties source enable the matching tolerance editors and file pickers.
 * Name, child and CCS validations feed CanSave, which gates SaveCommand; saving only raises Saved,
 * so the listener must call CreateProfile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using MetaScope.Molfile;
using Pritelio.Atlanta;
using Pritelio.Atlanta.Extensions;
using Pritelio.Atlanta.MVVM;
using Pritelio.Metabolomics.Search;
using Pritelio.Darlington.Parser;
using Pritelio.Rothbury.Core;
using ReactiveUI;

namespace MetaScope
{
    public class EditSearchProfileViewModel : ReactiveObject
    {
        private readonly IFileInfoFactory factory;
        /// <summary>
        /// Changes only the Title and SaveButtonText wording; saving behaves the same for new and
        /// existing profiles.
        /// </summary>
        private readonly bool isNew;
        /// <summary>
        /// Raised by DoSave with this view model as sender; the handler reads the result through
        /// CreateProfile.
        /// </summary>
        public event EventHandler Saved;

        public EditSearchProfileViewModel(MetaScopeSearchProfile profile, bool isNew, IFileInfoFactory factory)
        {
            this.isNew = isNew;
            this.factory = factory;
            // The can-execute check reads CanSave, which the validation stream at the end of the
            // constructor keeps current.
            SaveCommand = new RelayCommand(_ => DoSave(), _ => CanSave);
            ProfileName = profile.Name;

            // WhenAny emits the current value on subscription, so an empty name shows its error
            // message as soon as the dialog opens.
            this.WhenAny(me => me.ProfileName, x => Unit.Default).Subscribe(_ => CheckProfileName());

            ParsingRuleSets = metascopeFormatterCollection;
            // Set before the subscription below so its first emission sees a non-null selection.
            SelectedParsingRuleSet = "MetaScope Excel"; // Default
            this.WhenAny(me => me.SelectedParsingRuleSet, x => Unit.Default).Subscribe(_ =>
            {
                // A plain string such as "MetaScope Excel" is not an ISdfFormatter, so choosing it
                // forces MsMsSearchType to None; CanDoMetFrag is computed and has no notification
                // of its own, so it is raised here.
                if (!CanDoMetFrag)
                    MsMsSearchType = MsMsSearchType.None;
                this.RaisePropertyChanged(nameof(CanDoMetFrag));
            });

            // Assigning the stored rules can reset MsMsSearchType to None through the subscription
            // above, so the stored MS/MS type is assigned only after this line.
            SelectedParsingRuleSet = profile.ParsingRules;
            MsMsSearchType = profile.MsMsSearchType;
            AdditionalPropertiesSource = profile.AdditionalPropertiesSource;
            massSearchViewModel = new DoubleWithToleranceTypeViewModel("Precursor tolerance", false,
                new[] { ToleranceType.Da, ToleranceType.Ppm }, profile.MassTolerance);
            retentionTimeSearchViewModel = new DoubleWithToleranceTypeViewModel("Retention time within", true,
                new[] { ToleranceType.Minutes, ToleranceType.Percent }, profile.RetentionTimeTolerance);
            ccsSearchViewModel = new DoubleWithToleranceTypeViewModel("CCS within", true,
                new[] { ToleranceType.AngstromsSquared, ToleranceType.Percent }, profile.CcsTolerance);

            var isTheoretical = this.WhenAny(me => me.MsMsSearchType, x => x.Value).Select(x => x == MsMsSearchType.Theoretical);
            // The fragment tolerance is fixed to ppm with no other choices, because the profile
            // keeps only the number MzPpm, which CreateProfile reads back from Value.
            metFragRelError = new DoubleWithToleranceTypeViewModel("Fragment tolerance", false,
                Enumerable.Empty<ToleranceType>(),
                new Tolerance(true, profile.MzPpm, ToleranceType.Ppm)) { ToleranceTypeIsFixed = true };
            // Enabled only while the MS/MS search type is Theoretical, and updated again on every
            // change of that type.
            isTheoretical.Subscribe(x => metFragRelError.Enabled = x);

            var isDatabase = this.WhenAny(me => me.MsMsSearchType, x => x.Value).Select(x => x == MsMsSearchType.Database);
            supplementMassError = new DoubleWithToleranceTypeViewModel("Fragment tolerance", false,
                new[] { ToleranceType.Da, ToleranceType.Ppm }, profile.SupplementMassTolerance);
            isDatabase.Subscribe(x => supplementMassError.Enabled = x);

            // GetDefaultDatabasePath is passed as a delegate; this picker accepts Excel, CSV and
            // SDF files and is always enabled.
            databaseViewModel = new BrowseForFileViewModel(profile.DatabasePath, GetDefaultDatabasePath, "MetaScope databases|*.xls;*.xlsx;*.csv;*.sdf",
                Observable.Return(true), factory);
            // Empty paths are filtered out, so clearing the database leaves the current rule list
            // and selection as they are.
            databaseViewModel.ChosenPathChanged.Where(x => !string.IsNullOrEmpty(x)).Subscribe(UpdateParsingRulesForSelectedDatabase);
            supplementDatabaseViewModel = new BrowseForFileViewModel(profile.SupplementDatabasePath, GetDefaultDatabasePath, "Mass Spectral Database|*.msp",
                this.WhenAny(me => me.MsMsSearchType, x => x.Value == MsMsSearchType.Database), factory);
            additionalPropertiesViewModel = new BrowseForFileViewModel(profile.AdditionalPropertiesPath, GetDefaultDatabasePath, "Additional properties CSV files|*.csv",
                this.WhenAny(me => me.AdditionalPropertiesSource, x => x.Value == AdditionalPropertiesSource.Supplemental), factory);

            // This and the next subscription mirror the enum and the bool into each other; the
            // loop ends because RaiseAndSetIfChanged does not notify when a value is unchanged.
            this.WhenAny(me => me.AdditionalPropertiesSource, x => x.Value).Subscribe(x => AdditionalPropertiesFromSupplementalFile = (x == AdditionalPropertiesSource.Supplemental ));

            // selecting additional properties file changes the compound properties source to 'supplemental'
            this.WhenAny(me => me.AdditionalPropertiesFromSupplementalFile, x => x.Value ).Subscribe(x => AdditionalPropertiesSource =  x ? AdditionalPropertiesSource.Supplemental : AdditionalPropertiesSource.Database);

            // require a file if CCS is to be used & 'supplemental' source is selected
            var ccsErr = this.WhenAny(me => me.AdditionalPropertiesFromSupplementalFile, me => me.CCSSearchViewModel.Enabled, (file, useCcs) => new { UseFile = file.Value, UseCcs = useCcs.Value })
                             .Select( x => ( x.UseCcs && !x.UseFile ) ? "Please select an additional compound properties file" : string.Empty );
            // The error text is non-empty only when CCS search is enabled and no supplemental file
            // is selected; for example, CCS on with source Database gives the message. Before the
            // first emission the value is null.
            ccsErrorText = new ObservableAsPropertyHelper<string>(ccsErr, _ => this.RaisePropertyChanged(nameof(CcsErrorText)), null, (string) null);

            // The CCS rule is counted as valid when its error string is empty; ccsErr is
            // subscribed separately here and by the property helper above.
            var validations = new IValidatable[] { massSearchViewModel, retentionTimeSearchViewModel, ccsSearchViewModel,
                databaseViewModel, supplementDatabaseViewModel, additionalPropertiesViewModel, metFragRelError, supplementMassError,
                new ReactiveValidatable(ccsErr.Select(string.IsNullOrEmpty))};

            // CombineLatest emits only after both sides have produced a value. CanSave is true
            // only when the name has no error and the combined child validation reports true.
            var isValid = this.WhenAny(me => me.ProfileNameErrorMessage, e => string.IsNullOrEmpty(e.Value))
                              .CombineLatest(validations.AllValid(),
                                             (a, b) => a && b);

            isValid.Subscribe(b => CanSave = b);
        }


        /// <summary>
        /// A path that the factory cannot turn into file info is handled like a non-SDF file. For
        /// example, "lipids.SDF" lowercases to ".sdf", so the SDF formatters are listed. The
        /// current selection is kept if it is already an SDF formatter; otherwise a default is
        /// chosen from the file name. For an .xlsx file an SDF selection is replaced by "MetaScope
        /// Excel", while any other non-null selection stays.
        /// </summary>
        void UpdateParsingRulesForSelectedDatabase(string path)
        {
            IFileInfo fileInfo;
            try
            {
                fileInfo = factory.Create(path);
            }
            catch (Exception)
            {
                fileInfo = null;
            }

            if (fileInfo != null && fileInfo.Extension.ToLowerInvariant().Equals(".sdf"))
            {
                ParsingRuleSets = sdfFormatters.Items;
                if (!(SelectedParsingRuleSet is ISdfFormatter))
                    SelectedParsingRuleSet = sdfFormatters.ChooseAppropriateDefault(fileInfo.Name);
            }
            else
            {
                ParsingRuleSets = metascopeFormatterCollection;
                if (SelectedParsingRuleSet == null || SelectedParsingRuleSet is ISdfFormatter)
                    SelectedParsingRuleSet = "MetaScope Excel";
            }

            // ParsingRuleSets has no notifying setter, and the selection may be unchanged, so both
            // notifications are raised explicitly.
            this.RaisePropertyChanged(nameof(ParsingRuleSets));
            this.RaisePropertyChanged(nameof(SelectedParsingRuleSet));
        }

        /// <summary>
        /// Holds either the single Excel name string or SDF formatter items, hence the object type.
        /// </summary>
        public IEnumerable<object> ParsingRuleSets { get; private set; }

        private readonly SdfFormatters sdfFormatters = new SdfFormatters();
        private readonly IEnumerable<string> metascopeFormatterCollection = new[] { "MetaScope Excel" };

        private object selectedParsingRules;
        /// <summary>
        /// Either the string "MetaScope Excel" or an ISdfFormatter; CanDoMetFrag and the rule
        /// update test it by type.
        /// </summary>
        public object SelectedParsingRuleSet
        {
            get { return selectedParsingRules; }
            set { this.RaiseAndSetIfChanged(ref selectedParsingRules, value); }
        }

        private readonly DoubleWithToleranceTypeViewModel massSearchViewModel;
        public DoubleWithToleranceTypeViewModel MassSearchViewModel
        {
            get { return massSearchViewModel; }
        }

        private readonly DoubleWithToleranceTypeViewModel retentionTimeSearchViewModel;
        public DoubleWithToleranceTypeViewModel RetentionTimeSearchViewModel
        {
            get { return retentionTimeSearchViewModel; }
        }

        private readonly DoubleWithToleranceTypeViewModel ccsSearchViewModel;
        public DoubleWithToleranceTypeViewModel CCSSearchViewModel
        {
            get { return ccsSearchViewModel; }
        }

        private ObservableAsPropertyHelper<string> ccsErrorText;
        public string CcsErrorText { get { return ccsErrorText.Value; } }

        private readonly DoubleWithToleranceTypeViewModel metFragRelError;
        public DoubleWithToleranceTypeViewModel MetFragRelErrorViewModel
        {
            get { return metFragRelError; }
        }

        private readonly DoubleWithToleranceTypeViewModel supplementMassError;
        public DoubleWithToleranceTypeViewModel SupplementMassErrorViewModel
        {
            get { return supplementMassError; }
        }

        private readonly BrowseForFileViewModel databaseViewModel;
        public BrowseForFileViewModel DatabaseViewModel
        {
            get { return databaseViewModel; }
        }

        private readonly BrowseForFileViewModel additionalPropertiesViewModel;
        public BrowseForFileViewModel AdditionalPropertiesViewModel
        {
            get { return additionalPropertiesViewModel; }
        }

        private readonly BrowseForFileViewModel supplementDatabaseViewModel;
        public BrowseForFileViewModel SupplementDatabaseViewModel
        {
            get { return supplementDatabaseViewModel; }
        }

        private bool additionalPropertiesFromSupplementalFile = false;
      
        /// <summary>
        /// Looks for an "SDF Databases" folder beside the assembly containing MetaScopeViewModel;
        /// returns null when the directory name is unavailable or the folder does not exist.
        /// </summary>
        private static string GetDefaultDatabasePath()
        {
            var dllPath = System.IO.Path.GetDirectoryName(typeof(MetaScopeViewModel).Assembly.Location);
            if (dllPath == null)
                return null;
            var databasePath = System.IO.Path.Combine(dllPath, "SDF Databases");
            if (!System.IO.Directory.Exists(databasePath))
                return null;
            return databasePath;
        }

        private void DoSave() => Saved.Raise(this);

        public string Title
        {
            get { return isNew ? "Create New Search Parameters" : "Edit Search Parameters"; }
        }

        public ICommand SaveCommand { get; private set; }

        public string SaveButtonText
        {
            get { return isNew ? "Create search parameters" : "Save search parameters"; }
        }

        private string profileName;
        public string ProfileName
        {
            get { return profileName; }
            set { this.RaiseAndSetIfChanged(ref profileName, value); }
        }

        private void CheckProfileName()
        {
            // A null message means the name is valid, which the validation stream tests with
            // string.IsNullOrEmpty.
            ProfileNameErrorMessage = string.IsNullOrEmpty(ProfileName) ? "Please enter a name for this parameter set." : null;
        }

        private string profileNameErrorMessage;
        public string ProfileNameErrorMessage
        {
            get { return profileNameErrorMessage; }
            set { this.RaiseAndSetIfChanged(ref profileNameErrorMessage, value); }
        }

        private bool canSave;
        public bool CanSave
        {
            get { return canSave; }
            set { this.RaiseAndSetIfChanged(ref canSave, value); }
        }

        private MsMsSearchType msMsSearchType;
        public MsMsSearchType MsMsSearchType
        {
            get { return msMsSearchType; }
            set { this.RaiseAndSetIfChanged(ref msMsSearchType, value); }
        }

        private AdditionalPropertiesSource additionalPropertiesSource;
        public AdditionalPropertiesSource AdditionalPropertiesSource
        {
            get { return additionalPropertiesSource; }
            set { this.RaiseAndSetIfChanged(ref additionalPropertiesSource, value); }
        }

        /// <summary>
        /// Kept in step with AdditionalPropertiesSource by the two constructor subscriptions, and
        /// used in the CCS file rule.
        /// </summary>
        public bool AdditionalPropertiesFromSupplementalFile
        {
            get { return additionalPropertiesFromSupplementalFile; }
            set { this.RaiseAndSetIfChanged(ref additionalPropertiesFromSupplementalFile, value); }
        }

        /// <summary>
        /// Reads the backing field directly; its change notification is raised by the selection
        /// subscription in the constructor.
        /// </summary>
        public bool CanDoMetFrag
        {
            get { return selectedParsingRules is ISdfFormatter; }
        }

        public bool HasDriftTimeData { get; set; }

        public ICommand MetaScopeReferenceLinkCommand
        {
            // A new command is created on each read of this property.
            get { return new RelayCommand(param => WebLink.Open<MetaScopePlugin>("Progenesis MetaScope")); }
        }

        /// <summary>
        /// Copies every current value, whether or not its editor is enabled; for example, a
        /// supplement database path is stored even when the MS/MS type is Theoretical.
        /// </summary>
        public MetaScopeSearchProfile CreateProfile()
        {
            return new MetaScopeSearchProfile(ProfileName)
            {
                ParsingRules = selectedParsingRules,
                DatabasePath = databaseViewModel.ChosenPath,
                MassTolerance = MassSearchViewModel.Tolerance,
                RetentionTimeTolerance = RetentionTimeSearchViewModel.Tolerance,
                CcsTolerance = CCSSearchViewModel.Tolerance,
                MsMsSearchType = MsMsSearchType,
                MzPpm = metFragRelError.Value,
                SupplementMassTolerance = SupplementMassErrorViewModel.Tolerance,
                SupplementDatabasePath = supplementDatabaseViewModel.ChosenPath,
                AdditionalPropertiesSource = AdditionalPropertiesSource,
                AdditionalPropertiesPath = additionalPropertiesViewModel.ChosenPath
            };
        }

    }
}
