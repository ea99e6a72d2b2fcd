// Tests the SD-file compound database: SdFileReaderAdapter over SdFileReader, the V2000 molfile parsing and the SD formatters.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MetaScope;
using MetaScope.Molfile;
using Pritelio.Darlington.Parser;
using Pritelio.Metabolomics.Search;
using Xunit;

/// <summary>
/// Each test reads sdf_records.sdf or sdf_mcard.sdf from the Data folder beside the test assembly,
/// and every asserted index, id and problem number depends on the exact contents of those files.
/// </summary>
public class SdFileDatabaseTests
{
    const string Redirect = "http://redirect.example/redirect/outbound?p=";

    static string DataPath(string name)
    {
        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
    }

    // As MetaScopeViewModel.SelectReader and PrepareSearchEngine join them.
    static (List<IPossibleCompoundIdentification> Compounds, int[] ProblemLines) Read(string path, object parsingRules,
        CompoundAdditionalProperties additionalProperties = null, bool requireRetentionTime = false, RecordCompoundSdfs recordCompoundSdfs = null)
    {
        // The adapter wraps the reader and is disposed at the end of the block. A fresh
        // RecordCompoundSdfs is made when the caller does not pass one to inspect.
        using (var reader = new SdFileReaderAdapter(new SdFileReader(File.OpenRead(path), parsingRules, recordCompoundSdfs ?? new RecordCompoundSdfs())))
        {
            var compounds = reader.Compounds(additionalProperties ?? CompoundAdditionalProperties.CreateBlank(), requireRetentionTime, CancellationToken.None).ToList();
            // Problems are read only after ToList has pulled every compound, because they are
            // gathered while the records are read. Each problem is cast to SdFileException to get
            // the line where the bad record was found.
            return (compounds, reader.Problems.Cast<SdFileException>().Select(problem => problem.LineNumber).ToArray());
        }
    }

    static object[] Describe(IPossibleCompoundIdentification compound)
    {
        // The mass is rounded to six decimals so the expected arrays can compare it with plain
        // equality.
        return new object[] { compound.CompoundId, compound.Description, compound.Formula, Math.Round(compound.NeutralMass, 6), compound.TheoreticalRetentionTime, compound.URL };
    }

    [Fact]
    public void LoadsEachRecordAroundBrokenOnesWithSupplementedTimesAndRecordTexts()
    {
        var recordCompoundSdfs = new RecordCompoundSdfs();
        var additionalProperties = new CompoundAdditionalProperties(true, new Dictionary<string, AdditionalProperties>
        {
            { "175", new AdditionalProperties(2.5, new CcsLookup(150, new Dictionary<string, double>())) }
        });
        // The supplied properties give id 175 a time of 2.5 minutes and a CCS of 150. The file's
        // own time for 175 is 1.5 minutes, as the formatter theory below shows, so the 2.5
        // asserted here shows that the supplied time wins.
        var (compounds, problemLines) = Read(DataPath("sdf_records.sdf"), SdfFormatters.DefaultFormatter, additionalProperties, false, recordCompoundSdfs);

        // Ethanol is drawn twice without hydrogens or items, methanol with a formula item alone; the methyl radical has an empty PubChem id.
        var ethanol = compounds[1].CompoundId;
        var methanol = compounds[4].CompoundId;
        Assert.Equal(new[]
        {
            new object[] { "175", "Acetic acid anion", "C2H3O2-", 59.0133, TimeSpan.FromMinutes(2.5), Redirect + "pubchemc&param=175" },
            new object[] { ethanol, "ethanol", "C2H6O", 46.041865, null, "" },
            new object[] { "LMFA00000001", "methyl", "CH3", 15.023475, TimeSpan.FromMinutes(2), Redirect + "lipidmaps&param=LMFA00000001" },
            new object[] { ethanol, "ethyl alcohol", "C2H6O", 46.041865, null, "" },
            new object[] { methanol, "methanol", "CH4O", 32.026215, null, "" },
            new object[] { compounds[5].CompoundId, "ammonium", "H4N", 18.034374, null, "" }
        }, compounds.Select(Describe));
        // Both ethanol records receive the same generated id, while methanol gets a different id
        // of the same length.
        Assert.Equal(new[] { 15, 15 }, new[] { ethanol.Length, methanol.Length });
        Assert.NotEqual(ethanol, methanol);
        Assert.Equal(150, compounds[0].TheoreticalCcsLookup.For("[M+H]+"));
        // The short atom line and the short counts line.
        Assert.Equal(new[] { 90, 111 }, problemLines);
        var text = File.ReadAllText(DataPath("sdf_records.sdf"));
        // A record's kept text runs from its first line through its "$$$$" terminator. The file
        // uses bare line feeds, so they are widened to the platform newline before the comparison.
        Assert.Equal(text.Substring(0, text.IndexOf("$$$$") + 4).Replace("\n", Environment.NewLine), recordCompoundSdfs["175"]);
        // The keys are compared with the distinct ids, so the two ethanol records are kept under a
        // single key.
        Assert.Equal(compounds.Select(compound => compound.CompoundId).Distinct().OrderBy(id => id), recordCompoundSdfs.Keys.OrderBy(id => id));

        // Blank lines after the last record are no record; a record's name line may be blank.
        var path = Path.GetTempFileName();
        try
        {
            // Replacing "ammonium\n" blanks the last record's name line, and the two extra line
            // feeds add trailing blank lines after the final record.
            File.WriteAllText(path, text.Replace("ammonium\n", "\n") + "\n\n");
            var (trailed, trailedProblemLines) = Read(path, SdfFormatters.DefaultFormatter, additionalProperties);
            Assert.Equal(new object[] { compounds[5].CompoundId, "", "H4N", 18.034374, null, "" }, Describe(trailed[5]));
            // The first five records must read the same as from the unchanged file. The count and
            // the problems must not change either, so the trailing blank lines yield neither a
            // record nor a problem.
            Assert.Equal(compounds.Take(5).Select(Describe), trailed.Take(5).Select(Describe));
            Assert.Equal(compounds.Count, trailed.Count);
            Assert.Equal(problemLines, trailedProblemLines);
        }
        finally
        {
            // The temporary file is deleted even when an assertion fails.
            File.Delete(path);
        }
    }

    [Theory]
    [InlineData(null, "175", "Acetic acid anion", "C2H3O2-", 59.0133, "pubchemc")]
    [InlineData("MetaScope Excel", "175", "Acetic acid anion", "C2H3O2-", 59.0133, "pubchemc")]
    [InlineData("PubChem Compound", "175", "acetate", "C2H3O2-", 59.0133, "pubchemc")]
    [InlineData("Lipid Maps", "LMFA01010002", "Acetic acid anion", "C2H3O2", 59.0134, "lipidmaps")]
    [InlineData("HMDB", "HMDB0000042", "Acetate", "C2H4O2", 60.0211, "hmdb")]
    public void EachFormatterTakesItsOwnKeys(string formatterName, string id, string description, string formula, double mass, string site)
    {
        // As a kept profile gives them: the formatter of that name, else the name itself.
        var parsingRules = new SdfFormatters().Items.FirstOrDefault(formatter => formatter.FormatterName == formatterName) ?? (object) formatterName;
        var compounds = Read(DataPath("sdf_records.sdf"), parsingRules).Compounds;

        // Each formatter reads id, description, formula and mass from its own data items, while
        // the 1.5-minute time is the same for all of them. The link is the shared redirect prefix,
        // then the formatter's site key, then the id.
        Assert.Equal(new object[] { id, description, formula, mass, TimeSpan.FromMinutes(1.5), Redirect + site + "&param=" + id }, Describe(compounds[0]));
        // The second record, ethanol drawn without items, gets an empty link under every
        // formatter.
        Assert.Equal("", compounds[1].URL);
    }

    [Fact]
    public void RequiredRetentionTimeMakesEachRecordWithoutOneAProblem()
    {
        // With a time required, records that lack one are not returned and are counted as problems
        // instead.
        var (compounds, problemLines) = Read(DataPath("sdf_records.sdf"), null, requireRetentionTime: true);

        Assert.Equal(new[] { "175", "LMFA00000001" }, compounds.Select(compound => compound.CompoundId));
        // Problems 90 and 111 are the two broken records from the first test. The other four are
        // the records with no time.
        Assert.Equal(new[] { 69, 90, 107, 111, 130, 138 }, problemLines);
    }

    [Fact]
    public void McardFileTakesIdAndDescriptionFromTheNameLine()
    {
        // The file is copied into a fresh random folder so it can carry the Mcard_HMDB name,
        // because the formatter is chosen from the file name alone.
        var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
        try
        {
            var path = Path.Combine(directory.FullName, "Mcard_HMDB.sdf");
            File.Copy(DataPath("sdf_mcard.sdf"), path);
            var formatter = new SdfFormatters().ChooseAppropriateDefault(Path.GetFileName(path));
            var compounds = Read(path, formatter).Compounds;

            Assert.Equal("Mcard", formatter.FormatterName);
            // The Mcard formatter takes the id and description from the name line, and its link
            // uses a different prefix than Redirect.
            Assert.Equal(new[]
            {
                new object[] { "HMDB00001", "Some name", "CH5N", 31.042199, TimeSpan.FromMinutes(4.5), "http://vendor.example/redirect/outbound?p=hmdb&param=HMDB00001" },
                new object[] { "X1", "hydrogen chloride", "ClH", 35.976678, null, "" }
            }, compounds.Select(Describe));
        }
        finally
        {
            // The recursive delete removes the copied file together with the folder.
            directory.Delete(true);
        }
    }
}
