/*
 * Holds one named search profile, seeded from the application's saved settings when constructed
 * and changed afterwards through its settable properties. The read-only display properties are
 * recomputed from the stored values on every read, so nothing needs re-syncing when a path or
 * setting changes. On request, the MS/MS choice and ppm error become fragmentation parameters for
 * a given ionization mode. A copy can be made under a fresh name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Pritelio.Darlington.Parser;
using Pritelio.Metabolomics.Search;

namespace MetaScope
{
    public class MetaScopeSearchProfile
    {
        public MetaScopeSearchProfile(string name)
        {
            Name = name;
            DatabasePath = Properties.Settings.Default.DatabasePath;
            // Both mass tolerances are always created enabled. The retention-time and CCS
            // tolerances take their enabled flag from the saved settings. Every tolerance type is
            // looked up by the name stored in settings.
            MassTolerance = new Tolerance(
                true,
                Properties.Settings.Default.MassTolerance,
                ToleranceType.FromName(Properties.Settings.Default.SelectedMassToleranceType));
            RetentionTimeTolerance = new Tolerance(
                Properties.Settings.Default.ApplyTimeTolerance,
                Properties.Settings.Default.TimeTolerance,
                ToleranceType.FromName(Properties.Settings.Default.SelectedTimeToleranceType));
            CcsTolerance = new Tolerance(
                Properties.Settings.Default.ApplyCcsWindow,
                Properties.Settings.Default.CcsTolerance,
                ToleranceType.FromName(Properties.Settings.Default.SelectedCcsToleranceType));
            SupplementMassTolerance = new Tolerance(
                true,
                Properties.Settings.Default.SupplementMassTolerance,
                ToleranceType.FromName(Properties.Settings.Default.SelectedSupplementMassToleranceType));
            // A new profile starts with no MS/MS search and empty supplement and
            // additional-properties paths. MzPpm is still loaded, so it is ready if the search
            // type is switched to Theoretical.
            MsMsSearchType = MsMsSearchType.None;
            MzPpm = Properties.Settings.Default.MetFragRelativeError;
            SupplementDatabasePath = String.Empty;
            AdditionalPropertiesSource = AdditionalPropertiesSource.Database;
            AdditionalPropertiesPath = String.Empty;
        }

        public string Name { get; private set; }
        public string Database { get { return Path.GetFileName(DatabasePath); } }
        public string SupplementDatabase { get { return Path.GetFileName(SupplementDatabasePath); } }
        public string AdditionalPropertiesFileName { get { return Path.GetFileName(AdditionalPropertiesPath); } }
        /// <summary>
        /// Any ParsingRules object that does not implement ISdfFormatter, including null, is
        /// reported as the Excel format.
        /// </summary>
        public string DataFormat { get { return ParsingRules is ISdfFormatter formatter ? formatter.FormatterName : "MetaScope Excel"; } }
        /// <summary>
        /// The ppm value appears only for theoretical fragmentation, with up to three decimals: an
        /// MzPpm of 5 gives "5 ppm" and 2.12345 gives "2.123 ppm". Any other search type gives an
        /// empty string.
        /// </summary>
        public string MetFragParams { get { return MsMsSearchType == MsMsSearchType.Theoretical ? String.Format("{0:0.###} ppm", MzPpm) : String.Empty; } }

        public object ParsingRules { get; set; }
        public string DatabasePath { get; set; }
        public Tolerance MassTolerance { get; set; }
        public Tolerance RetentionTimeTolerance { get; set; }
        public Tolerance CcsTolerance { get; set; }
        public Tolerance SupplementMassTolerance { get; set; }
        public MsMsSearchType MsMsSearchType { get; set; }
        public string SupplementDatabasePath { get; set; }
        public AdditionalPropertiesSource AdditionalPropertiesSource { get; set; }
        public string AdditionalPropertiesPath { get; set; }

        public double MzAbsolute
        {
            // The value is computed from MzPpm on each read, so it follows any change to MzPpm.
            get
            {
                return FragmentationSearchParameters.MzAbsoluteForMzPpmInTheoreticalFragmentation(MzPpm);
            }
        }

        public double MzPpm { get; set; }

        public FragmentationSearchParameters GetFragmentationSearchParameters(int ionizationMode)
        {
            // Both flags come from the single MsMsSearchType value, so at most one is true, and
            // both are false for None.
            return new FragmentationSearchParameters(
                MsMsSearchType == MsMsSearchType.Theoretical,
                MzAbsolute, MzPpm, ionizationMode,
                MsMsSearchType == MsMsSearchType.Database, SupplementMassTolerance.Range);
        }

        public static MetaScopeSearchProfile CreateNew()
        {
            return new MetaScopeSearchProfile(string.Empty);
        }

        public MetaScopeSearchProfile Duplicate(IList<string> namesToAvoid)
        {
            // Each Tolerance is rebuilt as a new object, so editing the copy's tolerances leaves
            // the original alone. ParsingRules is assigned by reference, so both profiles share
            // it. The initializer overwrites every value the constructor took from settings.
            return new MetaScopeSearchProfile(UniqueNameGenerator.Generate(Name, namesToAvoid))
            {
                AdditionalPropertiesPath = AdditionalPropertiesPath,
                AdditionalPropertiesSource = AdditionalPropertiesSource,
                CcsTolerance = new Tolerance(CcsTolerance.Enabled, CcsTolerance.Value, CcsTolerance.Type),
                DatabasePath = DatabasePath,
                MassTolerance = new Tolerance(MassTolerance.Enabled, MassTolerance.Value, MassTolerance.Type),
                MsMsSearchType = MsMsSearchType,
                MzPpm = MzPpm,
                ParsingRules = ParsingRules,
                RetentionTimeTolerance = new Tolerance(RetentionTimeTolerance.Enabled, RetentionTimeTolerance.Value, RetentionTimeTolerance.Type),
                SupplementDatabasePath = SupplementDatabasePath,
                SupplementMassTolerance = new Tolerance(SupplementMassTolerance.Enabled, SupplementMassTolerance.Value, SupplementMassTolerance.Type)
            };
        }
    }
}
