/*
 * How one SD-file record's name, data items and structure become a compound's id, description,
 * formula, mass, retention time and URL; the formatters of SdfFormatters each read their own keys.
 */
using System;
using System.Collections.Generic;
using Pritelio.Metabolomics.Search.Compound;

namespace MetaScope
{
    public interface ISdfFormatter
    {
        string FormatterName { get; }

        SdfInfo Format(string name, IDictionary<string, string> data, IList<IStructuredAtomModel> atoms, IList<StructuredBondModel> bonds);
    }

    /// <summary>What a formatter read of one record; empty text where the record has no such item.</summary>
    public class SdfInfo
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public string Formula { get; set; }
        public string NeutralMass { get; set; }
        public TimeSpan? RetentionTime { get; set; }
        public string Url { get; set; }
    }
}
