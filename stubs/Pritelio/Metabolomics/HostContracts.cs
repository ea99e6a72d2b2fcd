/*
 * Stands in for the host search library's contracts that the host hands in (adducts, measured
 * features and compounds, MS/MS matches), with plain data classes beside them as the host's part,
 * for the host example and the tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pritelio.Metabolomics.Search
{
    /// <summary>
    /// Interfaces for adducts, measured features, measured compounds and MS/MS scores, with small
    /// read-only classes that implement them from constructor arguments.
    /// SearchableFeature.NeutralMass multiplies the measured m/z by the adduct's absolute charge
    /// and subtracts the adduct's mass: m/z 181.07 with a +1 adduct of mass 1.01 gives 180.06.
    /// </summary>
    public interface ISearchAdduct
    {
        string Name { get; }
        /// <summary>Signed charge, e.g. +1 for [M+H]+, -1 for [M-H]-.</summary>
        int Charge { get; }
        /// <summary>What the adduct adds to the neutral mass, for its whole charge.</summary>
        double Mass { get; }
    }

    public interface ISearchableFeature
    {
        /// <summary>Charge state, unsigned.</summary>
        int Charge { get; }
        double AdductedMz { get; }
        double? Ccs { get; }
        IList<FragmentPeak> Fragments { get; }
        double NeutralMass(ISearchAdduct adduct);
    }

    public interface ISearchableAdductedCompound
    {
        IList<ISearchableFeature> AdductedFeatures { get; }
        TimeSpan? RetentionTime { get; }
    }

    public class FragmentPeak
    {
        public FragmentPeak(double mz, double intensity)
        {
            Mz = mz;
            Intensity = intensity;
        }

        public double Mz { get; }
        public double Intensity { get; }
    }

    public interface IAdductMatchDetails
    {
        ISearchAdduct Adduct { get; }
        double FragmentationScore { get; }
    }

    public interface IAggregatedMatches
    {
        double FragmentationScore { get; }
    }

    public class AdductMatchDetails : IAdductMatchDetails
    {
        public AdductMatchDetails(ISearchAdduct adduct, double fragmentationScore)
        {
            Adduct = adduct;
            FragmentationScore = fragmentationScore;
        }

        public ISearchAdduct Adduct { get; }
        public double FragmentationScore { get; }
    }

    public class AggregatedMatches : IAggregatedMatches
    {
        public AggregatedMatches(double fragmentationScore)
        {
            FragmentationScore = fragmentationScore;
        }

        public double FragmentationScore { get; }
    }

    public class SearchAdduct : ISearchAdduct
    {
        public SearchAdduct(string name, int charge, double mass)
        {
            Name = name;
            Charge = charge;
            Mass = mass;
        }

        public string Name { get; }
        public int Charge { get; }
        public double Mass { get; }
    }

    public class SearchableFeature : ISearchableFeature
    {
        public SearchableFeature(int charge, double adductedMz, double? ccs = null, params FragmentPeak[] fragments)
        {
            Charge = charge;
            AdductedMz = adductedMz;
            Ccs = ccs;
            Fragments = fragments;
        }

        public int Charge { get; }
        public double AdductedMz { get; }
        public double? Ccs { get; }
        public IList<FragmentPeak> Fragments { get; }

        public double NeutralMass(ISearchAdduct adduct)
        {
            return AdductedMz * Math.Abs(adduct.Charge) - adduct.Mass;
        }
    }

    public class SearchableAdductedCompound : ISearchableAdductedCompound
    {
        public SearchableAdductedCompound(TimeSpan? retentionTime, params ISearchableFeature[] adductedFeatures)
        {
            RetentionTime = retentionTime;
            AdductedFeatures = adductedFeatures.ToList();
        }

        public IList<ISearchableFeature> AdductedFeatures { get; }
        public TimeSpan? RetentionTime { get; }
    }
}
