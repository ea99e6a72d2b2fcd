// Tests the search of the host's measured compounds (MetaScopeSearchEngine), built from a profile as MetaScopeViewModel.PrepareSearchEngine builds it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ExcelTableReader;
using Extensions.SharedComponents;
using MetaScope;
using Pritelio.Atlanta.Readers;
using Pritelio.Darlington.Parser;
using Pritelio.Metabolomics.Search;
using Xunit;

public class SearchTests
{
    /// <summary>
    /// This is the neutral mass of every measured compound, and the rows give their masses as
    /// offsets from it.
    /// </summary>
    const double Mass = 180.0633881;
    /// <summary>
    /// Measured adds these same adduct masses to Mass, so a candidate at exactly Mass matches both
    /// features with zero error.
    /// </summary>
    static readonly ISearchAdduct[] Adducts = { new SearchAdduct("[M+H]+", 1, 1.007276), new SearchAdduct("[M+Na]+", 1, 22.989218) };

    /// <summary>
    /// HostProgress records each progress value the engine sets and runs OnReport after each one,
    /// which the cancellation test uses to cancel mid-search. Reading Progress before any report
    /// throws, as Last does on an empty list.
    /// </summary>
    class HostProgress : IProgress
    {
        public readonly List<double> Reported = new List<double>();
        public Action OnReport = () => { };
        public string Title { get; set; }
        public double Progress { get { return Reported.Last(); } set { Reported.Add(value); OnReport(); } }
    }

    static string DataFile(string name)
    {
        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
    }

    // A measured compound at Mass, its [M+Na]+ feature at Mass + sodiumShift.
    static ISearchableAdductedCompound Measured(double sodiumShift = 0, int sodiumCharge = 1, params FragmentPeak[] fragments)
    {
        // Both features are at 10 minutes, and only the [M+H]+ feature carries the fragments.
        return new SearchableAdductedCompound(TimeSpan.FromMinutes(10), new SearchableFeature(1, Mass + 1.007276, 140, fragments),
            new SearchableFeature(sodiumCharge, Mass + sodiumShift + 22.989218, 150));
    }

    // Rows are Compound Id, Neutral Mass, Formula, Description, Retention Time (min).
    static List<IAdductedCompoundSearchResult> Search(MetaScopeSearchProfile profile, object[][] rows, ISearchableAdductedCompound[] measured,
        CompoundAdditionalProperties properties = null, bool hasDriftTimeData = true, HostProgress progress = null,
        SearchProgressTracker tracker = null, CancellationToken cancellationToken = default(CancellationToken))
    {
        properties = properties ?? CompoundAdditionalProperties.CreateBlank();
        var table = new[] { new object[] { "Compound Id", "Neutral Mass", "Formula", "Description", "Retention Time (min)" } }.Concat(rows)
            .Select((cells, index) => new ExcelTableRow(cells, index + 1));
        // Retention time is required only when the time tolerance is on and the properties have no
        // time column.
        var possibleCompounds = ExcelCompoundDatabaseReader.Compounds(table, properties,
            profile.RetentionTimeTolerance.Enabled && !properties.HasRetentionTimeColumn, cancellationToken);
        // Because it is Lazy, the msp file is read only when the engine first asks for
        // supplements. Entries that fail MspEntryValidator are dropped.
        var compoundSupplements = new Lazy<List<ICompoundSupplement>>(() => new MspReader(profile.SupplementDatabasePath)
            .ReadFragments(cancellationToken).Where(x => new MspEntryValidator(x).IsValid).Cast<ICompoundSupplement>().ToList());
        var engine = new MetaScopeSearchEngine(possibleCompounds, compoundSupplements, Adducts, profile.MassTolerance.Range,
            new RetentionTimeSearchLimit(profile.RetentionTimeTolerance), new CcsSearchLimit(profile.CcsTolerance, hasDriftTimeData));
        // Matches are aggregated as their mean FragmentationScore. A new HostProgress and tracker
        // are made when the test passes none.
        return engine.PerformSearch(measured, cancellationToken, new RecordCompoundSdfs(), profile.GetFragmentationSearchParameters(1),
            progress ?? new HostProgress(), matches => new AggregatedMatches(matches.Average(m => m.FragmentationScore)),
            tracker ?? new SearchProgressTracker()).ToList();
    }

    /// <summary>
    /// Ids are sorted and joined with spaces, so result order does not matter and no results give
    /// "".
    /// </summary>
    static string Ids(IEnumerable<IAdductedCompoundSearchResult> results)
    {
        return string.Join(" ", results.Select(r => r.Compound.CompoundId).OrderBy(id => id));
    }

    [Theory]
    [InlineData("ppm", 5, 1, "In1 In2")]
    [InlineData("Da", 0.0009, 1, "In1 In2")]
    [InlineData("ppm", 5, 2, "")]
    public void FindsCandidatesWithinTheMassToleranceOfEveryFeature(string toleranceType, double tolerance, int sodiumCharge, string expected)
    {
        var profile = new MetaScopeSearchProfile("p") { MassTolerance = new Tolerance(true, tolerance, ToleranceType.FromName(toleranceType)) };
        // A candidate at Mass + d misses the [M+H]+ feature by d and the shifted [M+Na]+ feature
        // by 0.001 - d, and both misses must fit. With 0.0009 Da, Out1 misses sodium by 0.00092
        // and Out2 misses hydrogen by 0.00092, so both fail while In1 and In2 pass. Five ppm of a
        // mass near 180 is about 0.0009 Da, so the ppm row gives the same ids.
        var rows = new[]
        {
            new object[] { "Out1", Mass + 0.00008, "C6H12O6" },
            new object[] { "In1", Mass + 0.00012, "C6H12O6" },
            new object[] { "NoElement", Mass + 0.0005, "C6H12Xx6" },
            new object[] { "In2", Mass + 0.00088 },
            new object[] { "Out2", Mass + 0.00092 },
        };
        var progress = new HostProgress();
        var tracker = new SearchProgressTracker();
        // This compound has no time and its features match no row, so it adds to the progress and
        // the count but not to the results.
        var nothing = new SearchableAdductedCompound(null, new SearchableFeature(1, 500), new SearchableFeature(1, 522));

        // With sodium charge 2 no row is expected, which shows that a feature's charge takes part
        // in the match.
        var results = Search(profile, rows, new[] { Measured(0.001, sodiumCharge), nothing }, progress: progress, tracker: tracker);

        Assert.Equal(expected, Ids(results));
        // The two measured compounds give two reports, at 50 and 100 percent done.
        Assert.Equal(new[] { 50.0, 100.0 }, progress.Reported);
        Assert.Equal(2, tracker.CompoundsSearched);
        // The charge 2 case stops here because it has no results to compare.
        if (results.Count == 0)
            return;
        var in1 = results.Single(r => r.Compound.CompoundId == "In1");
        var in2 = results.Single(r => r.Compound.CompoundId == "In2");
        // The ppm error is taken against the candidate's neutral mass: -0.00088 / 180.06427 * 1e6
        // is about -4.887.
        Assert.Equal(-0.00088 / (Mass + 0.00088) * 1e6, in2.MassErrorPpm, 6);
        // In1 and In2 have the same two errors, swapped between the features. In1, which is closer
        // on [M+H]+, must score higher.
        Assert.True(in1.Score > in2.Score);
    }

    [Theory]
    [InlineData("minutes", 0.1, true, false, true, "A D E")]
    [InlineData("%", 1, true, false, true, "A D E")]
    [InlineData("minutes", 0.1, false, true, true, "A B C")]
    [InlineData("minutes", 0.1, false, true, false, "A B C D E")]
    [InlineData("minutes", 0.1, false, false, true, "A B C D E")]
    public void LeavesOutCandidatesOutsideTheTimeAndCcsWindows(string timeType, double time, bool timeOn, bool ccsOn, bool hasDriftTimeData, string expected)
    {
        var profile = new MetaScopeSearchProfile("p")
        {
            RetentionTimeTolerance = new Tolerance(timeOn, time, ToleranceType.FromName(timeType)),
            CcsTolerance = new Tolerance(ccsOn, 2.5, ToleranceType.Percent)
        };
        // The measured time is 10 minutes, so a 0.1-minute window keeps A at 10.08, D and E. It
        // drops B at 10.12 and C, which has no time, and 1% of 10 minutes is the same window. With
        // CCS on and drift data, the searchCcs.csv values keep A, B and C and drop D and E.
        // Without drift data, or with both windows off, all five are kept.
        var rows = new[]
        {
            new object[] { "A", Mass, null, null, 10.08 },
            new object[] { "B", Mass, null, null, 10.12 },
            new object[] { "C", Mass, null, null, null },
            new object[] { "D", Mass, null, null, 10.0 },
            new object[] { "E", Mass, null, null, 10.0 },
        };
        var properties = new AdditionalPropertiesFileReader(new ResettableStreamReader(File.OpenRead(DataFile("searchCcs.csv")))).Read(CancellationToken.None);

        Assert.Equal(expected, Ids(Search(profile, rows, new[] { Measured() }, properties, hasDriftTimeData)));
    }

    [Fact]
    public void CancelledSearchEndsInOperationCanceledException()
    {
        var source = new CancellationTokenSource();
        // The token is cancelled on the first progress report, while two compounds are still left
        // to search.
        var progress = new HostProgress { OnReport = source.Cancel };

        // ThrowsAny also accepts subclasses of OperationCanceledException.
        Assert.ThrowsAny<OperationCanceledException>(() => Search(new MetaScopeSearchProfile("p"), new[] { new object[] { "A", Mass } },
            new[] { Measured(), Measured(), Measured() }, progress: progress, cancellationToken: source.Token));
    }

    [Theory]
    [InlineData(MsMsSearchType.Database, "A=50 B=30 C=")]
    [InlineData(MsMsSearchType.Theoretical, "A= B= C=")]
    public void ScoresCandidatesByTheirReferenceSpectra(MsMsSearchType type, string expected)
    {
        var profile = new MetaScopeSearchProfile("p") { MsMsSearchType = type, SupplementDatabasePath = DataFile("searchSpectra.msp") };
        // B has a description but no formula, and no row has a time.
        var rows = new[] { new object[] { "A", Mass }, new object[] { "B", Mass, null, "Beta" }, new object[] { "C", Mass } };

        // Two fragment peaks are put on the [M+H]+ feature and compared with the spectra in
        // searchSpectra.msp.
        var results = Search(profile, rows, new[] { Measured(0, 1, new FragmentPeak(163.0605, 100), new FragmentPeak(145.0507, 100)) })
            .OrderBy(r => r.Compound.CompoundId).ToList();

        // A null FragmentationScore prints as nothing after "=". C gets none under database
        // search, and no candidate gets one under theoretical search.
        Assert.Equal(expected, string.Join(" ", results.Select(r => r.Compound.CompoundId + "=" + r.FragmentationScore)));
        // Under database search, A's higher fragment score must also lift its overall score above
        // B's.
        Assert.True(type != MsMsSearchType.Database || results[0].Score > results[1].Score);
    }
}
