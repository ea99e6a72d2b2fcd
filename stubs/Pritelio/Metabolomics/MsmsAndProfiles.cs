/*
 * Stands in for the host search library's MS/MS parameters and supplements, the store of each
 * compound's SD record, and the naming of copies.
 */
using System.Collections.Generic;

namespace Pritelio.Metabolomics.Search
{
    public class FragmentationSearchParameters
    {
        public FragmentationSearchParameters(bool performTheoreticalFragmentation, double mzAbsolute, double mzPpm, int ionizationMode,
            bool performDatabaseSearch, IRange fragmentRange)
        {
            PerformTheoreticalFragmentation = performTheoreticalFragmentation;
            MzAbsolute = mzAbsolute;
            MzPpm = mzPpm;
            IonizationMode = ionizationMode;
            PerformDatabaseSearch = performDatabaseSearch;
            FragmentRange = fragmentRange;
        }

        public bool PerformTheoreticalFragmentation { get; }
        public double MzAbsolute { get; }
        public double MzPpm { get; }
        public int IonizationMode { get; }
        public bool PerformDatabaseSearch { get; }
        /// <summary>The fragment tolerance of the database search.</summary>
        public IRange FragmentRange { get; }

        /// <summary>The absolute m/z width that a ppm tolerance gives at m/z 200, the low end of fragment masses.</summary>
        public static double MzAbsoluteForMzPpmInTheoreticalFragmentation(double mzPpm)
        {
            return mzPpm * 200e-6;
        }
    }

    /// <summary>One reference spectrum of a compound (an .msp entry).</summary>
    public interface ICompoundSupplement
    {
        string Name { get; }
        double? PrecursorMz { get; }
        IList<FragmentPeak> Peaks { get; }
    }

    public interface IRecordCompoundSdfs
    {
        void Record(string compoundId, string sdfRecord);
    }

    /// <summary>Each compound's SD record text by compound id.</summary>
    public class RecordCompoundSdfs : Dictionary<string, string>, IRecordCompoundSdfs
    {
        public void Record(string compoundId, string sdfRecord)
        {
            this[compoundId] = sdfRecord;
        }
    }

    public static class UniqueNameGenerator
    {
        /// <summary>The name itself where it is free, else "name (2)", "name (3)" ... the first that is free.</summary>
        public static string Generate(string name, IList<string> namesToAvoid)
        {
            var candidate = name;
            for (var i = 2; namesToAvoid.Contains(candidate); i++)
                candidate = string.Format("{0} ({1})", name, i);
            return candidate;
        }
    }
}
