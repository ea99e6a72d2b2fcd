/*
 * Stands in for the host parser library's compound-database contracts and the additional
 * properties: the CSV of retention times and CCS values that override a database's, by compound id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Pritelio.Atlanta.Readers;
using Pritelio.Metabolomics.Search;

namespace Pritelio.Darlington.Parser
{
    public interface ICompoundDatabaseReader : IDisposable
    {
        IEnumerable<IPossibleCompoundIdentification> Compounds(CompoundAdditionalProperties compoundAdditionalProperties,
            bool requireRetentionTime, CancellationToken isCanceled);

        /// <summary>The records that could not be read.</summary>
        IEnumerable<Exception> Problems { get; }
    }

    public class CompoundIdentifier
    {
        public CompoundIdentifier(string value, string fieldName)
        {
            Value = value;
            FieldName = fieldName;
        }

        public string Value { get; }
        public string FieldName { get; }
    }

    public class AdditionalProperties
    {
        public static readonly AdditionalProperties None = new AdditionalProperties(null, CcsLookup.None);

        public AdditionalProperties(double? retentionTime, CcsLookup ccs)
        {
            RetentionTime = retentionTime;
            Ccs = ccs;
        }

        /// <summary>Minutes.</summary>
        public double? RetentionTime { get; }
        public CcsLookup Ccs { get; }
    }

    public class CompoundAdditionalProperties
    {
        readonly IDictionary<string, AdditionalProperties> byCompoundId;

        public CompoundAdditionalProperties(bool hasRetentionTimeColumn, IDictionary<string, AdditionalProperties> byCompoundId)
        {
            HasRetentionTimeColumn = hasRetentionTimeColumn;
            this.byCompoundId = byCompoundId;
        }

        public bool HasRetentionTimeColumn { get; }

        public static CompoundAdditionalProperties CreateBlank()
        {
            return new CompoundAdditionalProperties(false, new Dictionary<string, AdditionalProperties>());
        }

        public AdditionalProperties ForCompound(string compoundId)
        {
            return byCompoundId.TryGetValue(compoundId, out var properties) ? properties : AdditionalProperties.None;
        }
    }

    /// <summary>
    /// Reads the additional-properties CSV: a header row; "Compound ID"; optionally
    /// "Retention Time (min)"; "CCS" for every adduct or "CCS &lt;adduct name&gt;" for one.
    /// Numbers are invariant; a blank cell gives nothing.
    /// </summary>
    public class AdditionalPropertiesFileReader
    {
        readonly ResettableStreamReader reader;

        public AdditionalPropertiesFileReader(ResettableStreamReader reader)
        {
            this.reader = reader;
        }

        public CompoundAdditionalProperties Read(CancellationToken isCanceled)
        {
            using (reader)
            {
                var headers = Cells(reader.ReadLine() ?? string.Empty);
                var idColumn = Array.FindIndex(headers, h => h.Equals("Compound ID", StringComparison.OrdinalIgnoreCase));
                if (idColumn < 0)
                    throw new InvalidDataException("The additional properties file does not contain a \"Compound ID\" column.");
                var timeColumn = Array.FindIndex(headers, h => h.Equals("Retention Time (min)", StringComparison.OrdinalIgnoreCase));
                var ccsColumns = Enumerable.Range(0, headers.Length)
                    .Where(i => headers[i].Equals("CCS", StringComparison.OrdinalIgnoreCase) || headers[i].StartsWith("CCS ", StringComparison.OrdinalIgnoreCase))
                    .ToList();
                var byCompoundId = new Dictionary<string, AdditionalProperties>();
                var lineNumber = 1;
                for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    isCanceled.ThrowIfCancellationRequested();
                    lineNumber++;
                    var cells = Cells(line);
                    if (cells.Length <= idColumn || cells[idColumn].Length == 0)
                        continue;
                    double? forEveryAdduct = null;
                    var byAdductName = new Dictionary<string, double>();
                    foreach (var column in ccsColumns)
                    {
                        var ccs = Number(cells, column, lineNumber);
                        if (ccs.HasValue && headers[column].Length == 3)
                            forEveryAdduct = ccs;
                        else if (ccs.HasValue)
                            byAdductName[headers[column].Substring(4).Trim()] = ccs.Value;
                    }
                    byCompoundId[cells[idColumn]] = new AdditionalProperties(Number(cells, timeColumn, lineNumber), new CcsLookup(forEveryAdduct, byAdductName));
                }
                return new CompoundAdditionalProperties(timeColumn >= 0, byCompoundId);
            }
        }

        static string[] Cells(string line)
        {
            return line.Split(',').Select(c => c.Trim().Trim('"').Trim()).ToArray();
        }

        static double? Number(string[] cells, int column, int lineNumber)
        {
            if (column < 0 || column >= cells.Length || cells[column].Length == 0)
                return null;
            if (double.TryParse(cells[column], NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                return value;
            throw new InvalidDataException(string.Format(CultureInfo.CurrentCulture,
                "Line {0} of the additional properties file: '{1}' is not a number.", lineNumber, cells[column]));
        }
    }
}
