/*
 * Chooses whether extra compound properties come from the database or supplemental data.
 */
namespace MetaScope
{
    public enum AdditionalPropertiesSource
    {
        Database,
        Supplemental
    }
}
