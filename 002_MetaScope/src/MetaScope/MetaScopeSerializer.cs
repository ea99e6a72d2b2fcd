/*
 * A search profile as XML and back, for the kept profiles file: every settable property, the SDF
 * formatter by its name, and each tolerance as enabled, value and type name.
 */
using System.Linq;
using System.Xml.Linq;
using Extensions.SharedComponents;
using MetaScope.Molfile;
using Pritelio.Metabolomics.Search;

namespace MetaScope
{
    /// <summary>
    /// Serialize and Deserialize work as a pair: every element name written here is read back by
    /// the same name, so renaming one on either side loses that setting from profiles already kept.
    /// </summary>
    public class MetaScopeSerializer : ISearchProfileSerializer<MetaScopeSearchProfile>
    {
        /// <summary>
        /// Its Items are the formatters that a kept ParsingRules text is matched against on
        /// reading.
        /// </summary>
        private readonly SdfFormatters sdfFormatters = new SdfFormatters();

        public XElement Serialize(MetaScopeSearchProfile profile)
        {
            // A null string property is written as an empty element, which reads back as empty
            // text rather than null; MzPpm and the two enums are written as their invariant text
            // and enum names, which Deserialize parses back.
            return new XElement("SearchProfile",
                new XElement("Name", profile.Name),
                new XElement("ParsingRules", profile.DataFormat),
                new XElement("DatabasePath", profile.DatabasePath),
                Serialize("MassTolerance", profile.MassTolerance),
                Serialize("RetentionTimeTolerance", profile.RetentionTimeTolerance),
                Serialize("CcsTolerance", profile.CcsTolerance),
                Serialize("SupplementMassTolerance", profile.SupplementMassTolerance),
                new XElement("MsMsSearchType", profile.MsMsSearchType),
                new XElement("MzPpm", profile.MzPpm),
                new XElement("SupplementDatabasePath", profile.SupplementDatabasePath),
                new XElement("AdditionalPropertiesSource", profile.AdditionalPropertiesSource),
                new XElement("AdditionalPropertiesPath", profile.AdditionalPropertiesPath));
        }

        public MetaScopeSearchProfile Deserialize(XElement element)
        {
            // A missing element gives null for the string properties, but MzPpm, the enum
            // properties and the tolerances fail to read without theirs.
            var parsingRules = (string) element.Element("ParsingRules");
            return new MetaScopeSearchProfile((string) element.Element("Name"))
            {
                ParsingRules = sdfFormatters.Items.FirstOrDefault(f => f.FormatterName == parsingRules) ?? (object) parsingRules,
                DatabasePath = (string) element.Element("DatabasePath"),
                MassTolerance = Tolerance(element.Element("MassTolerance")),
                RetentionTimeTolerance = Tolerance(element.Element("RetentionTimeTolerance")),
                CcsTolerance = Tolerance(element.Element("CcsTolerance")),
                SupplementMassTolerance = Tolerance(element.Element("SupplementMassTolerance")),
                MsMsSearchType = (MsMsSearchType) System.Enum.Parse(typeof(MsMsSearchType), (string) element.Element("MsMsSearchType")),
                MzPpm = (double) element.Element("MzPpm"),
                SupplementDatabasePath = (string) element.Element("SupplementDatabasePath"),
                AdditionalPropertiesSource = (AdditionalPropertiesSource) System.Enum.Parse(typeof(AdditionalPropertiesSource), (string) element.Element("AdditionalPropertiesSource")),
                AdditionalPropertiesPath = (string) element.Element("AdditionalPropertiesPath")
            };
        }

        /// <summary>
        /// Writes one tolerance as attributes, e.g. Enabled="true" Value="5" and the type's Name,
        /// which ToleranceType.FromName turns back into the type when reading.
        /// </summary>
        private static XElement Serialize(string name, Tolerance tolerance)
        {
            return new XElement(name,
                new XAttribute("Enabled", tolerance.Enabled),
                new XAttribute("Value", tolerance.Value),
                new XAttribute("Type", tolerance.Type.Name));
        }

        /// <summary>
        /// All three attributes are required: a missing Enabled or Value attribute makes its cast
        /// throw instead of giving a default.
        /// </summary>
        private static Tolerance Tolerance(XElement element)
        {
            return new Tolerance((bool) element.Attribute("Enabled"), (double) element.Attribute("Value"),
                ToleranceType.FromName((string) element.Attribute("Type")));
        }
    }
}
