// Tests search profiles: editing with validation and data formats, duplicating, and keeping them in the profiles file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Extensions.SharedComponents;
using MetaScope;
using Pritelio.Metabolomics.Search;
using Pritelio.Rothbury.Core;
using Xunit;

public class SearchProfileTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder under the temp
    /// path. The constructor creates the folder and Dispose removes it with everything in it.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), "profile-" + Guid.NewGuid());

    public SearchProfileTests()
    {
        Directory.CreateDirectory(folder);
    }

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// Only the existence of the path matters to these tests, so the file is left empty.
    /// </summary>
    string Existing(string name)
    {
        var path = Path.Combine(folder, name);
        File.WriteAllText(path, "");
        return path;
    }

    /// <summary>
    /// The editor for a new profile is made valid with just a name and an existing spreadsheet
    /// database. The assertion gives later tests a known good start, so each failing CanSave comes
    /// from the one change a test makes.
    /// </summary>
    EditSearchProfileViewModel ValidEditor()
    {
        var editor = new EditSearchProfileViewModel(MetaScopeSearchProfile.CreateNew(), true, new FileInfoFactory());
        editor.ProfileName = "Plasma";
        editor.DatabaseViewModel.ChosenPath = Existing("compounds.xlsx");
        Assert.True(editor.CanSave);
        return editor;
    }

    [Fact]
    public void EditedProfileAndItsDuplicateAreSavedAndReadBack()
    {
        var editor = ValidEditor();
        // Its mcard name makes the editor guess the Mcard format, which is then overridden by
        // choosing HMDB.
        var database = Existing("mcard_plants.sdf");
        var supplement = Existing("spectra.msp");
        var properties = Existing("properties.csv");
        editor.DatabaseViewModel.ChosenPath = database;
        editor.SelectedParsingRuleSet = editor.ParsingRuleSets.Single(rules => rules.ToString() == "HMDB");
        // Choosing a spreadsheet resets the MS/MS type to None, as
        // DatabaseFileChoosesTheDataFormats shows, so the sdf database is chosen before this
        // setting.
        editor.MsMsSearchType = MsMsSearchType.Database;
        editor.SupplementDatabaseViewModel.ChosenPath = supplement;
        editor.MassSearchViewModel.Value = 3;
        editor.MassSearchViewModel.SelectedToleranceType = ToleranceType.Da;
        editor.RetentionTimeSearchViewModel.Enabled = true;
        editor.RetentionTimeSearchViewModel.Value = 0.4;
        editor.RetentionTimeSearchViewModel.SelectedToleranceType = ToleranceType.Percent;
        editor.CCSSearchViewModel.Enabled = true;
        editor.CCSSearchViewModel.Value = 1.5;
        editor.CCSSearchViewModel.SelectedToleranceType = ToleranceType.AngstromsSquared;
        editor.SupplementMassErrorViewModel.Value = 0.02;
        editor.SupplementMassErrorViewModel.SelectedToleranceType = ToleranceType.Da;
        editor.MetFragRelErrorViewModel.Value = 7;
        editor.AdditionalPropertiesViewModel.ChosenPath = properties;
        editor.AdditionalPropertiesFromSupplementalFile = true;
        MetaScopeSearchProfile saved = null;
        // The profile is captured inside the Saved handler, so the test relies on Execute raising
        // Saved before it returns.
        editor.Saved += (sender, args) => saved = editor.CreateProfile();
        Assert.True(editor.SaveCommand.CanExecute(null));
        editor.SaveCommand.Execute(null);

        var taken = new List<string> { "Plasma", "Plasma (2)" };
        // Both "Plasma" and "Plasma (2)" are taken, so the duplicate's name must avoid both of
        // them.
        var duplicate = saved.Duplicate(taken);
        Assert.DoesNotContain(duplicate.Name, taken);
        // Each tolerance of the duplicate must be a separate object, so editing one profile's
        // tolerance cannot change the other's.
        Assert.All(new[] { (saved.MassTolerance, duplicate.MassTolerance), (saved.RetentionTimeTolerance, duplicate.RetentionTimeTolerance),
            (saved.CcsTolerance, duplicate.CcsTolerance), (saved.SupplementMassTolerance, duplicate.SupplementMassTolerance) },
            pair => Assert.NotSame(pair.Item1, pair.Item2));
        // The "kept" subfolder does not exist yet, and Save is expected to create it.
        var persister = new SearchProfilesPersister<MetaScopeSearchProfile>(Path.Combine(folder, "kept", "profiles.xml"), new MetaScopeSerializer());
        persister.Save(new[] { saved, duplicate });
        var loaded = persister.Load();
        // Profiles load back in the order they were saved.
        Assert.Equal(new[] { "Plasma", duplicate.Name }, loaded.Select(profile => profile.Name));

        // The loaded profile, opened in an editor, must still allow saving and must find its HMDB
        // rule set among the choices.
        var reedited = new EditSearchProfileViewModel(loaded[0], false, new FileInfoFactory());
        Assert.True(reedited.CanSave);
        Assert.Contains(reedited.SelectedParsingRuleSet, reedited.ParsingRuleSets);
        foreach (var profile in loaded.Concat(new[] { reedited.CreateProfile() }))
        {
            // Each loaded profile, and the one recreated from the editor, must carry the same
            // settings. MzPpm holds the 7 set on MetFragRelErrorViewModel, and the source is
            // Supplemental because AdditionalPropertiesFromSupplementalFile was set.
            Assert.Equal(("HMDB", database, MsMsSearchType.Database, 7.0, supplement, AdditionalPropertiesSource.Supplemental, properties),
                (profile.DataFormat, profile.DatabasePath, profile.MsMsSearchType, profile.MzPpm, profile.SupplementDatabasePath,
                profile.AdditionalPropertiesSource, profile.AdditionalPropertiesPath));
            // Tolerance types come back by name, in the order mass, retention time, CCS,
            // supplement mass.
            Assert.Equal(new[] { (true, 3.0, "Da"), (true, 0.4, "%"), (true, 1.5, "Å²"), (true, 0.02, "Da") },
                new[] { profile.MassTolerance, profile.RetentionTimeTolerance, profile.CcsTolerance, profile.SupplementMassTolerance }
                    .Select(tolerance => (tolerance.Enabled, tolerance.Value, tolerance.Type.Name)));
        }
    }

    [Theory]
    [InlineData("no name")]
    [InlineData("no database")]
    [InlineData("missing database")]
    [InlineData("missing supplement")]
    [InlineData("no fragment tolerance")]
    public void EditorWithAFaultCannotSave(string fault)
    {
        var editor = ValidEditor();
        // The supplement and fragment tolerance faults only apply once an sdf database is chosen,
        // because a spreadsheet resets the MS/MS type to None.
        if (fault.EndsWith("supplement") || fault.EndsWith("tolerance"))
            editor.DatabaseViewModel.ChosenPath = Existing("plants.sdf");
        switch (fault)
        {
            case "no name":
                editor.ProfileName = "";
                Assert.Equal("Please enter a name for this parameter set.", editor.ProfileNameErrorMessage);
                break;
            case "no database":
                editor.DatabaseViewModel.ChosenPath = "";
                break;
            case "missing database":
                // These paths name files never created in the folder, so they fail the existence
                // check.
                editor.DatabaseViewModel.ChosenPath = Path.Combine(folder, "missing.xlsx");
                break;
            case "missing supplement":
                editor.MsMsSearchType = MsMsSearchType.Database;
                editor.SupplementDatabaseViewModel.ChosenPath = Path.Combine(folder, "missing.msp");
                break;
            case "no fragment tolerance":
                editor.MsMsSearchType = MsMsSearchType.Theoretical;
                // A zero fragment tolerance under theoretical MS/MS search counts as a fault.
                editor.MetFragRelErrorViewModel.Value = 0;
                break;
        }
        Assert.False(editor.CanSave);
        // CanExecute on the command must agree with CanSave.
        Assert.False(editor.SaveCommand.CanExecute(null));
    }

    [Fact]
    public void CcsWindowNeedsTheSupplementalPropertiesFile()
    {
        var editor = ValidEditor();
        editor.CCSSearchViewModel.Enabled = true;
        // Turning on the CCS window with no properties source gives this error and blocks saving.
        Assert.Equal("Please select an additional compound properties file", editor.CcsErrorText);
        Assert.False(editor.CanSave);
        editor.AdditionalPropertiesFromSupplementalFile = true;
        Assert.Equal(AdditionalPropertiesSource.Supplemental, editor.AdditionalPropertiesSource);
        // Choosing the supplemental source clears the error text, but saving stays blocked until
        // the properties file exists.
        Assert.Equal("", editor.CcsErrorText);
        Assert.False(editor.CanSave);
        editor.AdditionalPropertiesViewModel.ChosenPath = Existing("properties.csv");
        Assert.True(editor.CanSave);
    }

    [Theory]
    [InlineData("MCARD_Plants.SDF", "Mcard")]
    [InlineData("plants.sdf", "Auto-detect")]
    public void DatabaseFileChoosesTheDataFormats(string database, string guessed)
    {
        var editor = ValidEditor();
        var changed = new List<string>();
        editor.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);
        editor.DatabaseViewModel.ChosenPath = Existing(database);
        // Every sdf formatter is offered, in the order SdfFormatters lists them.
        Assert.Equal(new MetaScope.Molfile.SdfFormatters().Items.Select(formatter => formatter.FormatterName), editor.ParsingRuleSets.Select(rules => rules.ToString()));
        // The guess ignores case: MCARD_Plants.SDF gives Mcard, while plants.sdf gives
        // Auto-detect.
        Assert.Equal(guessed, ((ISdfFormatter) editor.SelectedParsingRuleSet).FormatterName);
        Assert.True(editor.CanDoMetFrag);
        editor.DatabaseViewModel.ChosenPath = Existing("mcard_other.sdf");
        // Choosing a second sdf file keeps the earlier choice, even for mcard_other.sdf after
        // plants.sdf.
        Assert.Equal(guessed, ((ISdfFormatter) editor.SelectedParsingRuleSet).FormatterName);
        editor.MsMsSearchType = MsMsSearchType.Theoretical;
        // Recorded changes are cleared so that only the notifications raised by switching to a
        // spreadsheet are checked.
        changed.Clear();
        editor.DatabaseViewModel.ChosenPath = Existing("compounds.xlsx");
        // A spreadsheet offers only the MetaScope Excel format, held as a plain string, and turns
        // MS/MS search off.
        Assert.Equal(new object[] { "MetaScope Excel" }, editor.ParsingRuleSets);
        Assert.Equal("MetaScope Excel", editor.SelectedParsingRuleSet);
        Assert.Equal(MsMsSearchType.None, editor.MsMsSearchType);
        Assert.False(editor.CanDoMetFrag);
        // The change to CanDoMetFrag must be announced so that bound views update.
        Assert.Contains(nameof(editor.CanDoMetFrag), changed);
    }
}
