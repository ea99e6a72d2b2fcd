using System;
using System.Linq;
using System.Threading;
using Extensions.SharedComponents;
using MetaScope;
using Pritelio.Metabolomics.Search;
using Xunit;

public class SmokeTests
{
    class HostProgress : IProgress { public string Title { get; set; } public double Progress { get; set; } }

    [Fact]
    public void Search()
    {
        var glucose = new PossibleCompoundIdentification("C6H12O6") { CompoundId = "G" };
        var profile = new MetaScopeSearchProfile("p");
        var adducts = new ISearchAdduct[] { new SearchAdduct("M+H", 1, 1.007276), new SearchAdduct("M+Na", 1, 22.989218) };
        var engine = new MetaScopeSearchEngine(new[] { glucose }, new Lazy<System.Collections.Generic.List<ICompoundSupplement>>(), adducts,
            profile.MassTolerance.Range, new RetentionTimeSearchLimit(profile.RetentionTimeTolerance), new CcsSearchLimit(profile.CcsTolerance, false));
        var progress = new HostProgress();
        var results = engine.PerformSearch(new ISearchableAdductedCompound[] { new SearchableAdductedCompound(TimeSpan.FromMinutes(2.5), new SearchableFeature(1, 181.070665), new SearchableFeature(1, 203.052607)) },
            CancellationToken.None, new RecordCompoundSdfs(), profile.GetFragmentationSearchParameters(1), progress, m => new AggregatedMatches(m.Max(x => x.FragmentationScore)), new SearchProgressTracker()).ToList();
        Assert.Single(results);
        Assert.Equal(100, progress.Progress);
    }

    [Fact]
    public void Editor()
    {
        var vm = new EditSearchProfileViewModel(new MetaScopeSearchProfile(""), true, new Pritelio.Rothbury.Core.FileInfoFactory());
        Assert.False(vm.CanSave);
        Assert.NotNull(vm.ProfileNameErrorMessage);
    }
}
