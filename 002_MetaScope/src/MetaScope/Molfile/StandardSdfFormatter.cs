using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Pritelio.Metabolomics.Search;
using Pritelio.Metabolomics.Search.Compound;

namespace MetaScope.Molfile
{
    /// <summary>
    /// An implementation of <see cref="ISdfFormatter" /> which allows arbitrary IDs, descriptions & formulae
    /// keys to be configured to handle different sources of SDFs.
    /// </summary>
    public class StandardSdfFormatter : ISdfFormatter
    {
        public const string RedirectUrlFormat = "http://redirect.example/redirect/outbound?p={0}&param={1}";

        public string[] IdKeys { get; set; }

        public string[] DescriptionKeys { get; set; }

        public string[] FormulaKeys { get; set; }

        public string[] NeutralMassKeys { get; set; }

        public string[] UrlKeys { get; set; }

        public string[] RetentionTimeKeys { get; set; }

        /// <summary>
        /// Gets or sets the URL which common IDs are redirected to.
        /// Should be a string compatible with <see cref="string.Format(IFormatProvider,string,object[])" />
        /// with a single parameter which is the ID.
        /// </summary>
        public string UrlFormat { get; set; }

        private bool isGeneratedId;

        /// <summary>
        /// Gets a dictionary which maps specific metadata id keys (e.g. PUBCHEM_COMPOUND_CID) to redirect
        /// urls: so, for example, PUBCHEM_COMPOUND_CID: 'pubchemc' would lead to a redirect url wth p=pubchemc
        /// being substituted into the output url.
        /// </summary>
        public IDictionary<string, string> UrlFormatters { get; set; }

        /// <summary>
        /// Gets the user-friendly name of this formatter.
        /// </summary>
        public string FormatterName { get; private set; }

        public StandardSdfFormatter(string name)
        {
            FormatterName = name;
            UrlFormatters = new Dictionary<string, string>();
        }

        /// <summary>
        /// Adds a redirect URL to <see cref="StandardSdfFormatter.UrlFormatters" /> for the specified
        /// wrapper name specified by the <paramref name="url" />, and for each metadata key given
        /// in <paramref name="idKeys" />.
        /// </summary>
        /// <param name="url">The wrapper name to redirect to.</param>
        /// <param name="idKeys">The metadata keys to redirect from.</param>
        public void AddUrlFormatters(string url, params string[] idKeys)
        {
            foreach (var key in idKeys)
            {
                UrlFormatters.Add(key, url);
            }
        }

        private static readonly string[] ignorableValues = new[] { "Not Available", "(None)", "No Name" };

        public override string ToString() { return FormatterName; }

        // Formatters are told apart by name, so that a profile's formatter read back from the
        // profiles file is the one of that name in the editor's list.
        public override bool Equals(object obj) { return obj is StandardSdfFormatter other && other.FormatterName == FormatterName; }

        public override int GetHashCode() { return FormatterName.GetHashCode(); }

        public SdfInfo Format(string name, IDictionary<string, string> data, IList<IStructuredAtomModel> atoms, IList<StructuredBondModel> bonds)
        {
            data.Add("{name}", name);

            var id = GetID(data, atoms, bonds);
            return new SdfInfo
            {
                Id = id,
                Description = GetDescription(data),
                Formula = Scan(data, FormulaKeys),
                NeutralMass = Scan(data, NeutralMassKeys),
                RetentionTime = ParseRetentionTime(Scan(data, RetentionTimeKeys)),
                Url = GetUrl(data, id)
            };
        }

        /// <summary>
        /// Parses the retention time.
        /// </summary>
        /// <param name="input">A string representing a retention time value in minutes.</param>
        /// <returns>The time represented by the <paramref name="input" />, or <c>null</c> if it could not be parsed.</returns>
        /// <remarks>This function treats values that are encoded as 'Unknown', or are empty strings, as <c>null</c>.</remarks>
        public static TimeSpan? ParseRetentionTime(string input)
        {
            if (string.IsNullOrEmpty(input) || input.Equals("unknown", StringComparison.InvariantCultureIgnoreCase))
            {
                return null;
            }

            // L&M and HMDB provide RTs with comma-separated thousands.
            // Use the invariant culture, as the values are likely to be provided with decimal points, rather than commas!
            return TimeSpan.FromMinutes(double.Parse(input, NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands, CultureInfo.InvariantCulture));
        }

        public string GetID(IDictionary<string, string> data, IList<IStructuredAtomModel> atoms, IList<StructuredBondModel> bonds)
        {
            var id = Scan(data, IdKeys);
            isGeneratedId = false;
            if (string.IsNullOrEmpty(id))
            {
                id = GenerateId(atoms, bonds);
                isGeneratedId = true;
            }

            return id;
        }

        public string GetDescription(IDictionary<string, string> data)
        {
            var description = Scan(data, DescriptionKeys);
            if (string.IsNullOrEmpty(description))
            {
                description = data["{name}"];
            }

            return description;
        }

        public string GetUrl(IDictionary<string, string> data, string id)
        {
            var url = Scan(data, UrlKeys);

            // If no actual URL is provided, try building a URL from the formatter rules.
            if (string.IsNullOrEmpty(url) && UrlFormatters.Any())
            {
                var key = ScanKey(data, IdKeys);
                if (!string.IsNullOrWhiteSpace(key) && UrlFormatters.ContainsKey(key))
                {
                    url = string.Format(RedirectUrlFormat, UrlFormatters[key], id);
                }
            }
            // If still no url, use the fallback UrlFormat if one is provided.
            if (string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(UrlFormat) && !isGeneratedId)
            {
                url = string.Format(RedirectUrlFormat, UrlFormat, id);
            }

            return url;
        }

        public static string Scan(IDictionary<string, string> data, params string[] keys)
        {
            if (keys == null) return "";

            foreach (var key in keys.Where(data.ContainsKey))
            {
                if (!string.IsNullOrWhiteSpace(data[key]) && !ignorableValues.Contains(data[key], StringComparer.InvariantCultureIgnoreCase))
                {
                    return data[key].Trim();
                }
            }

            return "";
        }

        private static string ScanKey(IDictionary<string, string> data, IEnumerable<string> keys)
        {
            return keys.Where(data.ContainsKey).FirstOrDefault(key => !string.IsNullOrWhiteSpace(data[key]) && !ignorableValues.Contains(data[key], StringComparer.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Creates a string that the 'same' molecules probably share, based on their
        /// structure.
        /// </summary>
        /// <returns>The first 15 characters of a hash derived from various properties of the
        /// molecule.</returns>
        protected string GenerateId(IList<IStructuredAtomModel> atoms, IList<StructuredBondModel> bonds)
        {
            var id = MolfileHasher.Hash(MolfileHasher.DescribeMolecule(atoms, bonds));

            id = id.Replace('+', '-').Replace('/', '@').Replace("=", "");
            if (id.Length > 15)
            {
                id = id.Substring(0, 15);
            }

            return id;
        }
    }
}
