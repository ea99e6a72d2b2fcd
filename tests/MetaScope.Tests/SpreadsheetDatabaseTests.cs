// Tests the compound database read from a spreadsheet, with times and CCS from an additional-properties CSV, as a search reads it.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ExcelTableReader;
using MetaScope;
using Pritelio.Atlanta.Readers;
using Pritelio.Darlington.Parser;
using Pritelio.Metabolomics.Search;
using Xunit;

/// <summary>
/// The expected values come from the contents of the data files beside the test assembly.
/// </summary>
public class SpreadsheetDatabaseTests
{
    static string DataFile(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);

    // As MetaScopeViewModel.GetCompoundAdditionalProperties reads the file.
    static CompoundAdditionalProperties ReadProperties(string name) =>
        new AdditionalPropertiesFileReader(new ResettableStreamReader(new FileStream(DataFile(name), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))).Read(CancellationToken.None);

    // As MetaScopeViewModel.PrepareSearchEngine asks for the compounds, with the time limit on.
    static IPossibleCompoundIdentification[] Compounds(object[][] rows, CompoundAdditionalProperties properties) =>
        ExcelCompoundDatabaseReader.Compounds(rows.Select((cells, index) => new ExcelTableRow(cells, index + 1)), properties, !properties.HasRetentionTimeColumn, CancellationToken.None).ToArray();

    [Theory]
    [InlineData("sheet.xlsx")]
    [InlineData("sheet.csv")]
    public void ReadsOneCandidatePerRowWithAdditionalPropertiesOverriding(string sheet)
    {
        var properties = ReadProperties("sheet-properties.csv");
        IPossibleCompoundIdentification[] compounds;
        using (var reader = new ExcelCompoundDatabaseReader(DataFile(sheet)))
        {
            // A time is required only when the properties file has no time column.
            compounds = reader.Compounds(properties, !properties.HasRetentionTimeColumn, CancellationToken.None).ToArray();
        }
        // Candidates come out one per row in sheet order, and the .xlsx and .csv sheets must read
        // the same.
        Assert.Equal(new[] { "G", "A", "S" }, compounds.Select(c => c.CompoundId));
        var glucose = compounds[0];
        // Glucose has a link and a 150-second time but no CCS, so its lookup returns null for
        // "M+H".
        Assert.Equal(new object[] { 180.06339, "Glucose", "C6H12O6", "http://g", TimeSpan.FromSeconds(150), null },
            new object[] { glucose.NeutralMass, glucose.Description, glucose.Formula, glucose.URL, glucose.TheoreticalRetentionTime, glucose.TheoreticalCcsLookup.For("M+H") });
        // The second candidate has neither a link nor a time, yet its lookup gives 140 for both
        // adducts.
        Assert.Equal(new object[] { null, null, 140.0, 140.0 },
            new object[] { compounds[1].URL, compounds[1].TheoreticalRetentionTime, compounds[1].TheoreticalCcsLookup.For("M+H"), compounds[1].TheoreticalCcsLookup.For("M+Na") });
        // S has a time of 4.5 minutes and a different CCS for each adduct.
        Assert.Equal(new object[] { TimeSpan.FromMinutes(4.5), 150.5, 160.25 },
            new object[] { compounds[2].TheoreticalRetentionTime, compounds[2].TheoreticalCcsLookup.For("M+H"), compounds[2].TheoreticalCcsLookup.For("M+Na") });
    }

    [Fact]
    public void TimesFromAdditionalPropertiesLiftTheNeedForATimeColumn()
    {
        // The sheet has no time column, yet no error is raised, because the properties file has
        // one and that turns the requirement off.
        var compounds = Compounds(new[] { new object[] { "Compound Id", "Neutral Mass" }, new object[] { "S", 342.11621 }, new object[] { "G", 180.06339 } }, ReadProperties("sheet-properties.csv"));
        // S gets its time from the properties, while G, which has no time there, gets none.
        Assert.Equal(new TimeSpan?[] { TimeSpan.FromMinutes(4.5), null }, compounds.Select(c => c.TheoreticalRetentionTime));
    }

    [Theory]
    [InlineData("", "", "Database does not contain any data.")]
    [InlineData("Compound Id|Mass|Retention Time (min)", "G|1|2", "The selected database file does not contain a \"Neutral Mass\" field.")]
    [InlineData("Id|Neutral Mass|Retention Time (min)", "G|1|2", "The selected database file does not contain a \"Compound Id\" field.")]
    [InlineData("Compound Id|Neutral Mass|Time", "G|1|2", "A retention time limit has been set but the selected database file does not contain a \"Retention Time (min)\" field.")]
    [InlineData("Compound Id|Neutral Mass|Retention Time (min)", "G|1|2/A|heavy|3", "Could not convert value 'heavy' in cell B3 to a Double.")]
    public void BadSheetsGiveTheirOwnMessage(string header, string data, string message)
    {
        // Header and data are joined with '/', split into rows, then split into cells at '|', and
        // cells that parse become doubles as a spreadsheet would give them. The empty case leaves
        // just "/", which RemoveEmptyEntries turns into no rows at all.
        var rows = (header + "/" + data).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(row => row.Split('|').Select(cell => double.TryParse(cell, out var number) ? (object)number : cell).ToArray()).ToArray();
        // Blank properties have no time column, so a time is required and a sheet with only a
        // "Time" column fails.
        var error = Assert.Throws<MetaScopeDatabaseException>(() => Compounds(rows, CompoundAdditionalProperties.CreateBlank()));
        // Rows are numbered from 1 with the header as row 1, so 'heavy' in the second cell of the
        // third row is cell B3.
        Assert.Equal(message, error.Message);
    }

    [Theory]
    [InlineData("sheet-properties-bad-number.csv", "Line 3 of the additional properties file: 'n/a' is not a number.")]
    [InlineData("sheet-properties-no-id.csv", "The additional properties file does not contain a \"Compound ID\" column.")]
    public void BadAdditionalPropertiesFilesSayWhatIsWrong(string name, string message)
    {
        // Bad properties files fail with InvalidDataException, and its message names the bad line
        // or the missing column.
        Assert.Equal(message, Assert.Throws<InvalidDataException>(() => ReadProperties(name)).Message);
    }
}
