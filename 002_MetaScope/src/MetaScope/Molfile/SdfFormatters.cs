/*
 * Builds the catalogue of SD-file formatters offered for choosing. A static constructor assembles
 * one shared auto-detect formatter with wide key lists and id-to-redirect mappings. Each instance
 * constructor lists that formatter first, then database-specific formatters, the shared mcard
 * formatter and a freshly built CAS formatter. Each formatter fills ids, descriptions, formulae,
 * masses, retention times and URLs by scanning its key arrays in order and taking the first key
 * whose value is non-blank and not a placeholder. ChooseAppropriateDefault picks between the
 * shared mcard and auto-detect formatters from a file name alone.
 */
using System.Collections.Generic;
using Pritelio.Metabolomics.Search.Compound;

namespace MetaScope.Molfile
{
    /// <summary>
    /// A set of <see cref="ISdfFormatter" /> implementations for various databases.
    /// </summary>
    public class SdfFormatters
    {
        /// <summary>
        /// The <see cref="ISdfFormatter" /> to use when no specific formatter has been requested.
        /// </summary>
        public static ISdfFormatter DefaultFormatter { get; private set; }

        /// <summary>
        /// Created once by the static field initializer, which runs before the static constructor
        /// body; every SdfFormatters instance and ChooseAppropriateDefault hand out this same
        /// object.
        /// </summary>
        private static readonly McardFormatter mcard = new McardFormatter();

        /// <summary>
        /// Runs once, before the first instance is built or any static member is used, so
        /// DefaultFormatter is already set when the instance constructor adds it to its list.
        /// </summary>
        static SdfFormatters()
        {
            // Key order is priority: Scan returns the first listed key with a usable value, so for
            // a record holding both PUBCHEM_COMPOUND_CID and HMDB_ID the id comes from the PubChem
            // key. Generic keys such as ID sit last so database-specific ones win.
            var defaultFormatter = new StandardSdfFormatter("Auto-detect")
            {
                IdKeys = new[] { "PUBCHEM_COMPOUND_CID", "pubchem_compound_id", "PUBCHEM_SID", "PUBCHEM.external_id",
                    "pubchem.external_id", "PUBCHEM_SUBSTANCE_ID", "LM_ID", "PdbId", "DATABASE_ID", "DRUGBANK_ID",
                    "HMDB_ID", "hmdb_id", "HMDB.external_id", "DRUGBANK_ID", "DRUGBANK.external_id", "drugbank.external_id",
                    "KEGG", "CAS", "CAS_RN", "CAT_NO", "MDL_NO", "ID" },
                DescriptionKeys = new[] { "COMMON_NAME", "DRUGBANK_GENERIC_NAME", "LONGNAME", "Name", "GENERIC_NAME", "NAME",
                    "HMDB_Name", "SYSTEMATIC_NAME", "IUPAC_NAME", "PUBCHEM_IUPAC_NAME", "JCHEM_IUPAC", "DRUGBANK_IUPAC_NAME",
                    "iupac", "DESCRIPTION", "SMILES" },
                FormulaKeys = new[] { "Formula", "PUBCHEM_MOLECULAR_FORMULA", "FORMULA", "JCHEM_FORMULA", "CHEMICAL_FORMULA", "Formula" },
                NeutralMassKeys = new[] { "EXACT_MASS", "PUBCHEM_EXACT_MASS", "JCHEM_EXACT_MASS", "DRUGBANK_EXACT_MASS" },
                RetentionTimeKeys = new[] { "RETENTION_TIME_MINS" },
                UrlKeys = new[] { "PUBCHEM_SUBSTANCE_URL", "LIPID_MAPS_URL", "LIPID_MAPS_CMPD_URL", "PUBCHEM_EXT_SUBSTANCE_URL", "URL" }
            };

            // Each id key may be mapped only once, since the mapping uses Dictionary.Add and a
            // repeated key would throw while the type initializes. GetUrl uses these when a record
            // has no URL key: a record whose first usable id key is LM_ID gets a redirect with
            // p=lipidmaps and that id value.
            defaultFormatter.AddUrlFormatters("pubchemc", "PUBCHEM_COMPOUND_CID", "PUBCHEM.external_id",
                "pubchem.external_id", "pubchem_compound_id");
            defaultFormatter.AddUrlFormatters("pubchems", "PUBCHEM_SUBSTANCE_ID", "PUBCHEM_SID");
            defaultFormatter.AddUrlFormatters("lipidmaps", "LM_ID");
            defaultFormatter.AddUrlFormatters("hmdb", "DATABASE_ID", "HMDB.external_id", "HMDB_ID", "hmdb_id");
            defaultFormatter.AddUrlFormatters("drugbank", "DRUGBANK_ID", "DRUGBANK.external_id", "drugbank.external_id");
            defaultFormatter.AddUrlFormatters("kegg", "KEGG", "KEGG.external_id", "kegg_compound_id");
            defaultFormatter.AddUrlFormatters("rcsb", "PdbId");
            defaultFormatter.AddUrlFormatters("chembank", "ChembankId");
            defaultFormatter.AddUrlFormatters("metlin", "metlin_id");
            defaultFormatter.AddUrlFormatters("cas", "CAS", "CAS_RN");

            // No UrlFormat is set on this formatter, so a record whose id key has no mapping here,
            // such as CAT_NO, or whose id was generated from the structure gets no URL.
            DefaultFormatter = defaultFormatter;
        }

        private readonly IList<ISdfFormatter> formatters = new List<ISdfFormatter>();

        public SdfFormatters()
        {
            formatters.Add(DefaultFormatter);
            // Database-specific formatters set only the keys their source uses. Scan treats an
            // unset key array as empty, so the PubChem Substance formatter, for example, always
            // yields an empty formula and mass. UrlFormat is the fallback wrapper name, used when
            // no URL key is present and the id was read rather than generated.
            formatters.Add(new StandardSdfFormatter("PubChem Compound")
            {
                IdKeys = new[] { "PUBCHEM_COMPOUND_CID", "pubchem_compound_id", "PUBCHEM.external_id", "pubchem.external_id" },
                DescriptionKeys = new[] { "SYSTEMATIC_NAME", "PUBCHEM_IUPAC_NAME" },
                FormulaKeys = new[] { "PUBCHEM_MOLECULAR_FORMULA" },
                NeutralMassKeys = new[] { "PUBCHEM_EXACT_MASS" },
                UrlKeys = new[] { "PUBCHEM_SUBSTANCE_URL", "PUBCHEM_EXT_SUBSTANCE_URL" },
                RetentionTimeKeys = new[] { "RETENTION_TIME_MINS" },
                UrlFormat = "pubchemc"
            });
            formatters.Add(new StandardSdfFormatter("PubChem Substance")
            {
                IdKeys = new[] { "PUBCHEM_SUBSTANCE_ID", "PUBCHEM_SID" },
                DescriptionKeys = new[] { "PUBCHEM_GENERIC_REGISTRY_NAME" },
                UrlKeys = new[] { "PUBCHEM_SUBSTANCE_URL", "PUBCHEM_EXT_SUBSTANCE_URL" },
                RetentionTimeKeys = new[] { "RETENTION_TIME_MINS" },
                UrlFormat = "pubchems"
            });
            formatters.Add(new StandardSdfFormatter("Lipid Maps")
            {
                IdKeys = new[] { "LM_ID" },
                DescriptionKeys = new[] { "COMMON_NAME" },
                FormulaKeys = new[] { "FORMULA" },
                NeutralMassKeys = new[] { "MASS" },
                UrlKeys = new[] { "LIPID_MAPS_URL" },
                RetentionTimeKeys = new[] { "RETENTION_TIME_MINS" },
                UrlFormat = "lipidmaps"
            });
            formatters.Add(new StandardSdfFormatter("HMDB")
            {
                IdKeys = new[] { "DATABASE_ID", "HMDB_ID", "hmdb_id" },
                DescriptionKeys = new[] { "HMDB_Name", "JCHEM_IUPAC" },
                FormulaKeys = new[] { "JCHEM_FORMULA" },
                NeutralMassKeys = new[] { "JCHEM_EXACT_MASS" },
                RetentionTimeKeys = new[] { "RETENTION_TIME_MINS" },
                UrlFormat = "hmdb"
            });
            formatters.Add(new StandardSdfFormatter("DrugBank")
            {
                IdKeys = new[] { "DRUGBANK_ID", "DRUGBANK.external_id", "drugbank.external_id" },
                DescriptionKeys = new[] { "GENERIC_NAME", "DRUGBANK_GENERIC_NAME", "DRUGBANK_IUPAC_NAME" },
                FormulaKeys = new[] { "CHEMICAL_FORMULA", "DRUGBANK_MOLECULAR_FORMULA" },
                NeutralMassKeys = new[] { "EXACT_MASS", "DRUGBANK_EXACT_MASS" },
                RetentionTimeKeys = new[] { "RETENTION_TIME_MINS" },
                UrlFormat = "drugbank"
            });
            formatters.Add(new StandardSdfFormatter("KEGG")
            {
                IdKeys = new[] { "KEGG" },
                DescriptionKeys = new[] { "NAME" },
                FormulaKeys = new[] { "FORMULA" },
                RetentionTimeKeys = new[] { "RETENTION_TIME_MINS" },
                UrlFormat = "kegg"
            });
            formatters.Add(new StandardSdfFormatter("RCSB PDB")
            {
                IdKeys = new[] { "PdbId" },
                DescriptionKeys = new[] { "Name" },
                FormulaKeys = new[] { "Formula" },
                RetentionTimeKeys = new[] { "RETENTION_TIME_MINS" },
                UrlFormat = "rcsb"
            });
            // {name} is the key Format inserts holding the record's name, so this formatter takes
            // that name as id and description whenever it is non-blank.
            formatters.Add(new StandardSdfFormatter("ChemDB")
            {
                IdKeys = new[] { "{name}", "PUBCHEM.external_id", "DRUGBANK.external_id" },
                DescriptionKeys = new[] { "{name}" },
                RetentionTimeKeys = new[] { "RETENTION_TIME_MINS" },
                UrlFormat = "chemdb"
            });
            formatters.Add(new StandardSdfFormatter("ChemBank")
            {
                IdKeys = new[] { "ChembankId" },
                RetentionTimeKeys = new[] { "RETENTION_TIME_MINS" },
                UrlFormat = "chembank"
            });
            formatters.Add(mcard);
            // Built by a new call each time, so each catalogue holds its own CAS formatter;
            // equality by name still matches it to others.
            formatters.Add(GenerateCasFormatter());
        }

        /// <summary>
        /// Gets the CAS formatter, which is the same as the 'default' one, but without the Pubchem etc keys.
        /// </summary>
        public static ISdfFormatter GenerateCasFormatter()
        {
            return new StandardSdfFormatter("CAS")
            {
                IdKeys = new[] { "CAS", "CAS_RN" },
                DescriptionKeys = new[] { "NAME", "SMILES" },
                RetentionTimeKeys = new[] { "RETENTION_TIME_MINS" },
                UrlFormat = "cas"
            };
        }

        public IList<ISdfFormatter> Items
        {
            get { return formatters; }
        }

        /// <summary>
        /// Given the filename of an SD file, this method tries to choose an appropriate formatter for it.
        /// This is not guaranteed to be correct, e.g. a formatter may exist that is a better fit for the
        /// file, but currently this method just looks for certain filenames.
        /// </summary>
        /// <returns>A suitable <see cref="ISdfFormatter" />.</returns>
        public ISdfFormatter ChooseAppropriateDefault(string filename)
        {
            // The name is lower-cased before matching, so a null filename would throw here.
            // Anything that doesn't match falls back to the auto-detect formatter, even when
            // another formatter would fit better.
            if (McardFormatter.FilenamePattern.IsMatch(filename.ToLowerInvariant()))
            {
                return mcard;
            }

            return DefaultFormatter;
        }
    }
}
