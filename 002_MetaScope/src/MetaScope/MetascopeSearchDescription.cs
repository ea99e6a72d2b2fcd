/*
 * What the host shows of the chosen search: the profile's name and its display properties.
 */
using System.Collections.Generic;
using Extensions.SharedComponents;

namespace MetaScope
{
    public class MetascopeSearchDescription : IMetabolomicsSearchDescription
    {
        public MetascopeSearchDescription(MetaScopeSearchProfile profile)
        {
            // The values are copied from the profile once, here, so later changes to the profile
            // show only in a newly created description.
            Name = profile.Name;
            // The keys are the labels the host shows beside each value; an empty value still keeps
            // its label.
            Properties = new Dictionary<string, string>
            {
                { "Database", profile.Database },
                { "Data format", profile.DataFormat },
                { "Supplement database", profile.SupplementDatabase },
                { "Additional properties", profile.AdditionalPropertiesFileName },
                { "Theoretical fragmentation", profile.MetFragParams }
            };
        }

        public string Name { get; private set; }
        public IDictionary<string, string> Properties { get; private set; }
    }
}
