/*
 * Holds fixed strings describing the build that produced this assembly, as read-only fields of an
 * internal static class.
 */
namespace Pritelio
{
    internal static class BuildDetails
    {
        public static readonly string MercurialChangeset = "220edabe038e";
        public static readonly string BuildPath = @"C:\BuildAgent\work\e29815db73bd7da8\MetaScope";
        public static readonly string BuildMachine = "BUILDHOST01";
        public static readonly string BuildTime = "10/19/2015 11:54:35";
    }
}
