/*
 * Reads candidate compounds from an SD file: each V2000 molfile record with its data items becomes
 * one possible compound identification through the chosen formatter. A record that can't be read
 * is kept in Problems, and reading goes on after its "$$$$".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using MetaScope.Molfile;
using Pritelio.Darlington.Parser;
using Pritelio.Metabolomics.Search;
using Pritelio.Metabolomics.Search.Compound;

namespace MetaScope
{
    public class SdFileReader : IDisposable
    {
        /// <summary>
        /// A record ends at this line; in most places it is compared after TrimEnd, but the skip
        /// loop in ReadCompounds needs an exact match.
        /// </summary>
        private const string EndOfRecord = "$$$$";
        /// <summary>
        /// Captures the key between the first angle brackets, e.g. "&gt; &lt;NAME&gt;  (1)" gives
        /// NAME.
        /// </summary>
        private static readonly Regex dataItemKey = new Regex("<([^>]*)>");
        private readonly LineByLineReader reader;
        private readonly ISdfFormatter formatter;
        private readonly IRecordCompoundSdfs recordCompoundSdfs;
        private readonly List<SdFileException> problems = new List<SdFileException>();
        /// <summary>
        /// Every line read for the record being read now; renewed for each record, it decides
        /// whether a failure was only trailing blank lines, whether the failed record still needs
        /// skipping, and it is the record text kept for recordCompoundSdfs.
        /// </summary>
        private List<string> recordLines;

        public SdFileReader(Stream stream, object parsingRules, IRecordCompoundSdfs recordCompoundSdfs)
        {
            reader = new LineByLineReader(stream);
            // Anything other than an ISdfFormatter, such as unmatched rules text or null, gets the
            // default formatter.
            formatter = parsingRules as ISdfFormatter ?? SdfFormatters.DefaultFormatter;
            this.recordCompoundSdfs = recordCompoundSdfs;
        }

        public IEnumerable<SdFileException> Problems
        {
            get { return problems; }
        }

        /// <summary>
        /// Reads the whole file, so that Problems is complete when this returns.
        /// </summary>
        public IList<IPossibleCompoundIdentification> ReadCompounds(CompoundAdditionalProperties compoundAdditionalProperties,
            bool requireRetentionTime, CancellationToken isCanceled)
        {
            var compounds = new List<IPossibleCompoundIdentification>();
            while (!reader.EndOfStream)
            {
                // Cancellation is checked only between records and lies outside the try, so it
                // ends the whole read instead of becoming a record problem.
                isCanceled.ThrowIfCancellationRequested();
                recordLines = new List<string>();
                try
                {
                    // Any failure in a record, from a short file to a bad number or a missing
                    // mass, lands in the catch below and costs only that record.
                    compounds.Add(ReadRecord(compoundAdditionalProperties, requireRetentionTime));
                }
                catch (Exception e)
                {
                    // Created before RestIsBlank reads any further lines.
                    var problem = new SdFileException(e, reader);
                    // Blank lines after the last record are no record.
                    if (recordLines.All(IsBlank) && RestIsBlank())
                        break;
                    problems.Add(problem);
                    // Skip to the end of the record, unless it failed after its end.
                    if (recordLines.LastOrDefault()?.TrimEnd() != EndOfRecord)
                    {
                        // If RestIsBlank found a non-blank line, that line has already been read,
                        // so the skip starts after it.
                        while (!reader.EndOfStream && reader.ReadLine() != EndOfRecord)
                        {
                        }
                    }
                }
            }

            return compounds;
        }

        /// <summary>
        /// Whitespace-only lines count as blank.
        /// </summary>
        private static bool IsBlank(string line)
        {
            return line.Trim().Length == 0;
        }

        /// <summary>
        /// Reads and keeps lines until the first non-blank one, which is consumed too; true only if
        /// the stream ends first.
        /// </summary>
        private bool RestIsBlank()
        {
            while (!reader.EndOfStream)
            {
                var line = reader.ReadLine();
                recordLines.Add(line);
                if (!IsBlank(line))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Running out of lines inside a record throws, which ReadCompounds turns into a problem
        /// or, for trailing blank lines, an end of reading.
        /// </summary>
        private string NextLine()
        {
            var line = reader.ReadLine();
            if (line == null)
                throw new EndOfStreamException("The SD file ended inside a record.");
            recordLines.Add(line);
            return line;
        }

        /// <summary>
        /// Follows the record's layout in order: three header lines, the counts line, that many
        /// atom and bond lines, property lines up to M  END, then data items up to $$$$.
        /// </summary>
        private IPossibleCompoundIdentification ReadRecord(CompoundAdditionalProperties compoundAdditionalProperties, bool requireRetentionTime)
        {
            var name = NextLine();
            NextLine(); // program and time stamp
            NextLine(); // comment
            var counts = new CountsLine(NextLine(), reader.Line);
            var molfileAtoms = new List<MolfileAtom>();
            for (int i = 0; i < counts.AtomCount; i++)
                molfileAtoms.Add(MolfileAtom.Parse(NextLine(), reader.Line));
            var molfileBonds = new List<MolfileBond>();
            for (int i = 0; i < counts.BondCount; i++)
                molfileBonds.Add(MolfileBond.Parse(NextLine(), reader.Line));
            var properties = new MPropertyParser(molfileAtoms, molfileBonds);
            // Only "M  " property lines are parsed; any other line before M  END is read and
            // ignored.
            for (var line = NextLine(); line.TrimEnd() != "M  END"; line = NextLine())
            {
                if (line.StartsWith("M  ", StringComparison.Ordinal))
                    properties.Parse(line);
            }

            var data = ReadDataItems();
            // Atoms are numbered from 1 in file order, matching the 1-based atom numbers molfiles
            // use.
            var atoms = molfileAtoms.Select((atom, index) => atom.ToAtom(index + 1)).ToList();
            var bonds = molfileBonds.Select(bond => (StructuredBondModel) bond.ToBond(atoms)).ToList();
            var info = formatter.Format(name, data, atoms, bonds);

            // A formula from the data items wins; without one it is worked out from the structure.
            var formula = string.IsNullOrEmpty(info.Formula) ? HillFormula(atoms) : info.Formula;
            var additionalProperties = compoundAdditionalProperties.ForCompound(info.Id);
            // A retention time from the additional properties, in minutes, overrides the record's
            // own, e.g. 2.5 becomes 2 minutes 30 seconds.
            var retentionTime = additionalProperties.RetentionTime.HasValue
                ? TimeSpan.FromMinutes(additionalProperties.RetentionTime.Value)
                : info.RetentionTime;
            if (requireRetentionTime && !retentionTime.HasValue)
                throw new InvalidDataException("A retention time limit has been set but this record has no retention time.");
            var compound = new PossibleCompoundIdentification(formula)
            {
                CompoundId = info.Id,
                IdFieldName = "ID",
                TheoreticalRetentionTime = retentionTime,
                TheoreticalCcsLookup = additionalProperties.Ccs,
                Description = info.Description,
                URL = info.Url
            };
            // The mass text is read with the invariant culture, so "181.07" parses while "181,07"
            // throws and makes the record a problem.
            if (!string.IsNullOrEmpty(info.NeutralMass))
                compound.NeutralMass = double.Parse(info.NeutralMass, NumberStyles.Float, CultureInfo.InvariantCulture);
            // Whether the mass came from the text or the formula, it must be a positive number.
            if (double.IsNaN(compound.NeutralMass) || compound.NeutralMass <= 0)
                throw new InvalidDataException("This record has no neutral mass, and none can be calculated from its formula.");

            // Only records that pass every check are recorded, under their id, as all their lines
            // including $$$$.
            recordCompoundSdfs.Record(info.Id, string.Join(Environment.NewLine, recordLines));
            return compound;
        }

        /// <summary>
        /// Reads the "&gt; &lt;KEY&gt;" items, each with its value lines up to a blank line, to the end of the record.
        /// </summary>
        private IDictionary<string, string> ReadDataItems()
        {
            // E.g. "> <FORMULA>", "C6H12O6", a blank line, then "$$$$" gives FORMULA = C6H12O6; a
            // value over several lines is joined with new lines, each line trimmed.
            var data = new Dictionary<string, string>();
            string key = null;
            for (var line = NextLine(); line.TrimEnd() != EndOfRecord; line = NextLine())
            {
                var match = dataItemKey.Match(line);
                // A header needs both a leading ">" and a bracketed key; a repeated key starts its
                // value again, so the last one wins.
                if (line.StartsWith(">", StringComparison.Ordinal) && match.Success)
                {
                    key = match.Groups[1].Value;
                    data[key] = string.Empty;
                }
                else if (IsBlank(line))
                    key = null;
                else if (key != null)
                    data[key] = data[key].Length == 0 ? line.Trim() : data[key] + Environment.NewLine + line.Trim();
            }

            return data;
        }

        /// <summary>
        /// The formula of the structure with its implicit hydrogens, in Hill order: C, H, then the
        /// others alphabetically (all alphabetically where there is no carbon).
        /// </summary>
        private static string HillFormula(IList<IStructuredAtomModel> atoms)
        {
            // E.g. C, C and O with 3, 2 and 1 implicit hydrogens give C2H6O, and a count of 1 gets
            // no digit; O with 2 implicit hydrogens has no carbon, so all is alphabetical: H2O.
            var counts = atoms.GroupBy(a => a.Symbol).ToDictionary(g => g.Key, g => g.Count());
            var hydrogens = atoms.Sum(a => a.ImplicitHydrogen);
            if (hydrogens > 0)
                counts["H"] = (counts.TryGetValue("H", out var explicitHydrogens) ? explicitHydrogens : 0) + hydrogens;
            var hasCarbon = counts.ContainsKey("C");
            return string.Concat(counts
                .OrderBy(c => hasCarbon && c.Key == "C" ? 0 : hasCarbon && c.Key == "H" ? 1 : 2)
                .ThenBy(c => c.Key, StringComparer.Ordinal)
                .Select(c => c.Value == 1 ? c.Key : c.Key + c.Value));
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }

    /// <summary>
    /// The SD file as a compound database.
    /// </summary>
    public class SdFileReaderAdapter : ICompoundDatabaseReader
    {
        private readonly SdFileReader reader;

        public SdFileReaderAdapter(SdFileReader reader)
        {
            this.reader = reader;
        }

        /// <summary>
        /// ReadCompounds returns an already complete list, so Problems is complete as soon as this
        /// returns.
        /// </summary>
        public IEnumerable<IPossibleCompoundIdentification> Compounds(CompoundAdditionalProperties compoundAdditionalProperties,
            bool requireRetentionTime, CancellationToken isCanceled)
        {
            return reader.ReadCompounds(compoundAdditionalProperties, requireRetentionTime, isCanceled);
        }

        public IEnumerable<Exception> Problems
        {
            get { return reader.Problems; }
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
