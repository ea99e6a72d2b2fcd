/*
 * Reads candidate compounds from a spreadsheet. The first row is taken as column headers and the
 * required columns are checked; each later row then becomes one possible compound identification.
 * Retention time and CCS can be overridden per compound from an additional-properties collection
 * keyed by compound id. The instance members wrap one reader opened in the constructor and
 * delegate to a static overload that accepts any row sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
 using System.Threading;
using Pritelio.Darlington.Parser;
using Pritelio.Metabolomics.Search;
using ExcelTableReader;

namespace MetaScope
{
    /// <summary>
    /// An implementation of ICompoundDatabaseReader that reads compound data from an Excel file.
    /// </summary>
    public class ExcelCompoundDatabaseReader : ICompoundDatabaseReader, IDisposable
    {
        private readonly ExcelReader excelReader;

        /// <summary>
        /// Instantiates an ExcelCompoundDatabaseReader that reads compound records from a file.
        /// </summary>
        /// <param name="databaseFileName">Specifies the path of the Excel file from which compounds will be read.</param>
        public ExcelCompoundDatabaseReader(string databaseFileName)
        {
            // The reader is created once and is the row source for every call to Compounds; it
            // stays open until Dispose is called.
            excelReader = new ExcelReader(databaseFileName, 1, 32, row => row.IsEmpty()); 
        }

        /// <summary>
        /// Ensures that ExcelCompoundDatabaseReader objects get disposed. 
        /// </summary>
        ~ExcelCompoundDatabaseReader() 
        { 
            // Dispose(false) does nothing here, because excelReader is disposed only when
            // isDisposing is true, so the finalizer never touches the managed reader.
            Dispose(false);
        }


        /// <summary>
        /// Reads and returns compound data from the Excel file.
        /// </summary>
        /// <param name="compoundAdditionalProperties">Specifies an optional collection of compound additional properties which can override
        /// the  theoretical retention time and theoretical collision cross-section read from the compound database.</param>
        /// <returns>Returns an enumerable of PossibleCompoundIdentification objects that contains the compounds read 
        /// from the Excel file.</returns>
        /// <exception cref="MetaScopeDatabaseException">Thrown if the Excel file is not correctly formatted. 
        /// Specifically, thrown if the Excel file is missing a Compound Id or Neutral Mass field.</exception>
        public IEnumerable<IPossibleCompoundIdentification> Compounds(
            CompoundAdditionalProperties compoundAdditionalProperties, bool requireRetentionTime, CancellationToken isCanceled)
        {
            return Compounds(excelReader, compoundAdditionalProperties, requireRetentionTime, isCanceled);
        }

        /// <summary>
        /// Reads compounds from the given Excel file reader.  This static utility method exists to make unit testing possible without having to 
        /// create Excel files.
        /// </summary>
        /// <param name="requireRetentionTime">Specifies whether or not compound records are required to have a Time field.</param>
        public static IEnumerable<IPossibleCompoundIdentification> Compounds(
            IEnumerable<ExcelTableRow> excelReader, 
            CompoundAdditionalProperties compoundAdditionalProperties,
            bool requireRetentionTime, 
            CancellationToken isCanceled)
        {
            var rows = excelReader.GetEnumerator();
            // The first row is consumed as the header row. A source with no rows at all is
            // rejected before any column is looked up.
            if (!rows.MoveNext()) throw new MetaScopeDatabaseException("Database does not contain any data.");
            var columns = rows.Current.ReadColumnHeaders();
            var dbColumns = new DataBaseColumns
            {
                Mass = columns.ColumnBeginning("Neutral Mass"),
                CompoundId = columns.ColumnBeginning("Compound Id"),
                Description = columns.ColumnBeginning("Description"),
                Formula = columns.ColumnBeginning("Formula"),
                Url = columns.ColumnBeginning("Url"),
                Time = columns.ColumnBeginning("Retention Time (min")
            };
            // A null column is treated as absent. Neutral Mass and Compound Id are always
            // required, and the time column only when requireRetentionTime is set. Description,
            // Formula and Url are optional and are read with a null default.
            if (dbColumns.Mass == null)
                throw new MetaScopeDatabaseException("The selected database file does not contain a \"Neutral Mass\" field.");
            if (dbColumns.CompoundId == null)
                throw new MetaScopeDatabaseException("The selected database file does not contain a \"Compound Id\" field.");
            if (requireRetentionTime && dbColumns.Time == null)
                throw new MetaScopeDatabaseException("A retention time limit has been set but the selected database file does not contain a \"Retention Time (min)\" field.");
            try
            {
                // ToList reads every row inside this try, so a value-type error from any row is
                // caught and rewrapped here, and cancellation is observed before returning. A lazy
                // sequence would raise those errors later at the caller, outside this handler.
                return ReadCompounds(compoundAdditionalProperties, rows, dbColumns, isCanceled).ToList(); // It's important not to do deferred enumeration of ReadCompounds.
            }
            catch (ExcelTableIncorrectValueTypeException e)
            {
                // Only the value-type error is converted, keeping its message and inner exception.
                // The OperationCanceledException from cancellation passes through unchanged.
                throw new MetaScopeDatabaseException(e.Message, e);
            }
        }

        private class DataBaseColumns
        {
            public ExcelTableColumn Mass { get; set; }
            public ExcelTableColumn CompoundId { get; set; }
            public ExcelTableColumn Description { get; set; }
            public ExcelTableColumn Formula { get; set; }
            public ExcelTableColumn Url { get; set; }
            public ExcelTableColumn Time
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Reading continues from the enumerator already advanced past the header row, so headers
        /// are never read as data.
        /// </summary>
        private static IEnumerable<IPossibleCompoundIdentification> ReadCompounds(CompoundAdditionalProperties compoundAdditionalProperties,
            IEnumerator<ExcelTableRow> rows, DataBaseColumns dbColumns, CancellationToken isCanceled)
        {
                while (rows.MoveNext())
                {
                    // Cancellation is checked once per data row, before that row is read.
                    isCanceled.ThrowIfCancellationRequested();
                    var neutralMass = rows.Current.ReadRequiredDouble(dbColumns.Mass);
                    var compoundId = new CompoundIdentifier(rows.Current.ReadRequiredString(dbColumns.CompoundId), "Compound Id");
                    var description = rows.Current.ReadString(dbColumns.Description, null);
                    var formula = rows.Current.ReadString(dbColumns.Formula, null);
                    var url = rows.Current.ReadString(dbColumns.Url, null);
                    // compoundAdditionalProperties is dereferenced for every data row, so it must
                    // not be null when the sheet has data rows.
                    var additionalProperties = compoundAdditionalProperties.ForCompound(compoundId.Value);
                    // A retention time from the additional properties wins over the sheet;
                    // otherwise the Time column is read with NaN as the default. For example, an
                    // override of 4.5 with 5.0 in the sheet gives 4.5, no override gives 5.0, and
                    // neither gives NaN.
                    var expectedRetentionTime = additionalProperties.RetentionTime ??
                          rows.Current.ReadDouble(dbColumns.Time, Double.NaN);
                    // NaN becomes a null TimeSpan, meaning no expected time. Any other value is
                    // taken as minutes, so 2.5 gives two minutes thirty seconds.
                    var theoreticalRetentionTime = !Double.IsNaN(expectedRetentionTime)
                        ? new TimeSpan?(TimeSpan.FromMinutes(expectedRetentionTime))
                        : null;
                    // The CCS lookup comes only from the additional properties, never from the
                    // sheet.
                    yield return new PossibleCompoundIdentification(formula)
                    {
                        CompoundId = compoundId.Value,
                        IdFieldName = compoundId.FieldName,
                        NeutralMass = neutralMass,
                        TheoreticalRetentionTime = theoreticalRetentionTime,
                        TheoreticalCcsLookup = additionalProperties.Ccs,
                        Description = description,
                        URL = url
                    };
                }
        }

        /// <summary>
        /// Closes the Excel file.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed once the reader has been released, so the finalizer will
            // not run later for this object.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the Excel file.
        /// </summary>
        /// <param name="isDisposing">Specifies whether the Excel reader should be disposed.</param>
        protected virtual void Dispose(bool isDisposing) 
        { 
            if (isDisposing && excelReader != null) excelReader.Dispose(); // important - releases the locked file so the user can edit the database while this app runs
        }

        /// <summary>
        /// There should never be any compound identifications ignored when reading records from the Excel file, so this always returns an empty list.
        /// This member exists merely to implement the ICompoundDatabaseReader interface.
        /// </summary>
        public IEnumerable<Exception> Problems
        {
            // Read failures are thrown from Compounds rather than collected, so there is nothing
            // to report here.
            get { return Enumerable.Empty<Exception>(); }
        }
    }
}
