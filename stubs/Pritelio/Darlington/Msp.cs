/*
 * Stands in for the host parser library's MSP reader: reference MS/MS spectra as text entries
 * ("Name:", "PrecursorMZ:", "Num Peaks:", then "m/z intensity" lines, a blank line between).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Pritelio.Metabolomics.Search;

namespace Pritelio.Darlington.Parser
{
    public class MspEntry : ICompoundSupplement
    {
        public string Name { get; set; }
        public double? PrecursorMz { get; set; }
        public int? NumPeaks { get; set; }
        public IList<FragmentPeak> Peaks { get; } = new List<FragmentPeak>();
    }

    public class MspReader
    {
        readonly string path;

        public MspReader(string path)
        {
            this.path = path;
        }

        public IEnumerable<MspEntry> ReadFragments(CancellationToken isCanceled)
        {
            MspEntry entry = null;
            foreach (var line in File.ReadLines(path).Select(l => l.Trim()).Concat(new[] { string.Empty }))
            {
                isCanceled.ThrowIfCancellationRequested();
                if (line.Length == 0)
                {
                    if (entry != null)
                        yield return entry;
                    entry = null;
                    continue;
                }
                entry = entry ?? new MspEntry();
                var colon = line.IndexOf(':');
                if (colon > 0)
                {
                    var value = line.Substring(colon + 1).Trim();
                    switch (line.Substring(0, colon).Trim().ToUpperInvariant())
                    {
                        case "NAME":
                            entry.Name = value;
                            break;
                        case "PRECURSORMZ":
                            entry.PrecursorMz = Number(value);
                            break;
                        case "NUM PEAKS":
                            entry.NumPeaks = (int?) Number(value);
                            break;
                    }
                    continue;
                }
                var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                var mz = Number(parts[0]);
                var intensity = parts.Length > 1 ? Number(parts[1]) : null;
                if (mz.HasValue && intensity.HasValue)
                    entry.Peaks.Add(new FragmentPeak(mz.Value, intensity.Value));
            }
        }

        static double? Number(string text)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : (double?) null;
        }
    }

    public class MspEntryValidator
    {
        readonly MspEntry entry;

        public MspEntryValidator(MspEntry entry)
        {
            this.entry = entry;
        }

        /// <summary>A name, at least one peak, and as many peaks as Num Peaks says.</summary>
        public bool IsValid => !string.IsNullOrWhiteSpace(entry.Name) && entry.Peaks.Count > 0 && entry.NumPeaks == entry.Peaks.Count;
    }
}
