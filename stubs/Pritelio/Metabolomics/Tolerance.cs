/*
 * Stands in for the host search library's tolerances: a value with its type (Da, ppm, minutes, %,
 * A^2), the range it allows around a value, and the retention-time and CCS windows built on them.
 */
using System;
using System.Linq;

namespace Pritelio.Metabolomics.Search
{
    /// <summary>What a tolerance allows around a value.</summary>
    public interface IRange
    {
        double HalfWidth(double around);
        bool Includes(double around, double value);
    }

    public class ToleranceType
    {
        public static readonly ToleranceType Da = new ToleranceType("Da", 0);
        public static readonly ToleranceType Ppm = new ToleranceType("ppm", 1e-6);
        public static readonly ToleranceType Minutes = new ToleranceType("minutes", 0);
        public static readonly ToleranceType Percent = new ToleranceType("%", 0.01);
        public static readonly ToleranceType AngstromsSquared = new ToleranceType("Å²", 0);
        static readonly ToleranceType[] all = { Da, Ppm, Minutes, Percent, AngstromsSquared };

        ToleranceType(string name, double relativeFactor)
        {
            Name = name;
            RelativeFactor = relativeFactor;
        }

        public string Name { get; }
        /// <summary>0 for an absolute type; else the fraction of the value that one unit is.</summary>
        public double RelativeFactor { get; }

        public static ToleranceType FromName(string name)
        {
            return all.Single(t => t.Name == name);
        }

        public override string ToString() => Name;
    }

    public class Tolerance : IRange
    {
        public Tolerance(bool enabled, double value, ToleranceType type)
        {
            Enabled = enabled;
            Value = value;
            Type = type;
        }

        public bool Enabled { get; }
        public double Value { get; }
        public ToleranceType Type { get; }
        public IRange Range => this;

        public double HalfWidth(double around)
        {
            return Type.RelativeFactor == 0 ? Value : Math.Abs(around) * Value * Type.RelativeFactor;
        }

        public bool Includes(double around, double value)
        {
            return Math.Abs(value - around) <= HalfWidth(around);
        }
    }

    public class RetentionTimeSearchLimit
    {
        public RetentionTimeSearchLimit(Tolerance tolerance)
        {
            Tolerance = tolerance;
        }

        public Tolerance Tolerance { get; }

        /// <summary>True when disabled; else the candidate's time within the tolerance of the measured time.</summary>
        public bool IsInWindow(IAdductedCompoundSearchResult result)
        {
            if (!Tolerance.Enabled)
                return true;
            var measured = result.SearchedCompound.RetentionTime;
            var expected = result.Compound.TheoreticalRetentionTime;
            return measured.HasValue && expected.HasValue
                && Tolerance.Includes(measured.Value.TotalMinutes, expected.Value.TotalMinutes);
        }
    }

    public class CcsSearchLimit
    {
        readonly Tolerance tolerance;
        readonly bool hasDriftTimeData;

        public CcsSearchLimit(Tolerance tolerance, bool hasDriftTimeData)
        {
            this.tolerance = tolerance;
            this.hasDriftTimeData = hasDriftTimeData;
        }

        /// <summary>True when disabled or without drift-time data; else each adduct's CCS within the tolerance of the candidate's.</summary>
        public bool IsInWindow(IAdductedCompoundSearchResult result)
        {
            if (!tolerance.Enabled || !hasDriftTimeData)
                return true;
            return result.Adducts.All(a =>
            {
                var expected = result.Compound.TheoreticalCcsLookup?.For(a.Adduct.Name);
                return expected.HasValue && a.Feature.Ccs.HasValue && tolerance.Includes(a.Feature.Ccs.Value, expected.Value);
            });
        }
    }
}
