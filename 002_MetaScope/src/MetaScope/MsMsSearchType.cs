/*
 * Chooses the MS/MS search mode: none, database or theoretical.
 */
namespace MetaScope
{
    public enum MsMsSearchType
    {
        None,
        Database,
        Theoretical
    }
}
