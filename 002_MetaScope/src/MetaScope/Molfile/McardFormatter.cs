/*
 * Turns an SDF record whose name matches a fixed heading into an SdfInfo. The identifier and
 * description come from the name, and the retention time comes from the RETENTION_TIME_MINS data
 * entry. An outbound link is built from the identifier. Names that do not match are passed
 * unchanged to the default formatter.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Pritelio.Metabolomics.Search.Compound;

namespace MetaScope.Molfile
{
    public class McardFormatter : ISdfFormatter
    {
        /// <summary>
        /// For "Beginning of SDF File of ABC1  Glucose", group 1 gives "ABC1" and group 2 gives
        /// "Glucose".
        /// </summary>
        private static readonly Regex mcard = new Regex(@"^Beginning of SDF File of ([A-Z0-9]+)\s+(.+)$");
        /// <summary>
        /// This pattern is anchored only at the start, so any text may follow ".sdf".
        /// </summary>
        public static Regex FilenamePattern = new Regex(@"^mcard_[a-z0-9_]+\.sdf");

        public SdfInfo Format(string name, IDictionary<string, string> data, IList<IStructuredAtomModel> atoms, IList<StructuredBondModel> bonds)
        {
            var match = mcard.Match(name);
            if(!match.Success)
                return SdfFormatters.DefaultFormatter.Format(name, data, atoms, bonds);

            return new SdfInfo
            {
                Id = match.Groups[1].Value,
                Description = match.Groups[2].Value,
                RetentionTime = StandardSdfFormatter.ParseRetentionTime(StandardSdfFormatter.Scan(data, "RETENTION_TIME_MINS")),
                Url = String.Format("http://vendor.example/redirect/outbound?p={0}&param={1}", "hmdb", match.Groups[1].Value)
            };
        }

        public string FormatterName
        {
            get { return "Mcard"; }
        }

        public override string ToString()
        {
            return FormatterName;
        }
    }
}
