/*
 * Writes peaks as an Agilent exclude MS/MS CSV: a title line, a column header, then one row per
 * peak excluding its precursor m/z and charge around its reference retention time. Fields come
 * from each peak dictionary through Get and the PeakToExportFormat keys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Text;
using LcmsExtensions;

namespace AgilentTargetedMsmsExport {
    public static class AgilentExcludeMsmsTable {
        /// <summary>
        /// Exported under the inclusion-list writer contract name, with Name and FileFilter
        /// metadata describing the entry and its save filter.
        /// </summary>
        [ExportMetadata("FileFilter", "[Beta] Agilent Exclude MSMS Table files (*.csv)|*.csv")]
        [Export("Nonlinear.Rothbury.Lcms.InclusionListWriter")]
        [ExportMetadata("Name", "[Beta] Agilent Exclude MSMS Table")]
        public static void Export(
                IEnumerable<IDictionary<string, object>> peaks,
                Stream stream
                ) {
        	StreamWriter sw = new StreamWriter(
                    stream,
                    Encoding.ASCII
                    ) {
                AutoFlush = false
                };

                // Write the header.
                sw.WriteLine("AutoPreferredExcludeMSMSTable");
                sw.WriteLine("On,Prec. m/z,Delta m/z (ppm),Z,Prec. Type,Ret. time (min),Delta ret. time (min),Iso. width,Collision energy"); 
                foreach (var peak in peaks) {
                    double referenceRetentionTime, mz, minimumRetentionTime, maximumRetentionTime, rangeRetentionTime;
                    int z;
                    referenceRetentionTime = peak.Get<TimeSpan>(PeakToExportFormat.ReferenceRetentionTime).TotalMinutes;
                    mz = peak.Get<double>(PeakToExportFormat.Mz);

                    minimumRetentionTime = peak.Get<TimeSpan>(PeakToExportFormat.MinimumRetentionTime).TotalMinutes;
                    maximumRetentionTime = peak.Get<TimeSpan>(PeakToExportFormat.MaximumRetentionTime).TotalMinutes;
                    z = peak.Get<int>(PeakToExportFormat.Z);
                    // Delta covers the wider side of an asymmetric window: reference 10.0, bounds
                    // 9.5 and 10.8 give max(0.8, 0.5) = 0.8 min.
                    rangeRetentionTime = Math.Max(maximumRetentionTime - referenceRetentionTime, referenceRetentionTime - minimumRetentionTime);

                    // Invariant culture keeps '.' as decimal mark so commas only split columns;
                    // m/z keeps at most six decimals (500.1234567 becomes 500.123457), and the
                    // trailing comma leaves collision energy empty.
                    sw.WriteLine(string.Format(
                        CultureInfo.InvariantCulture,
                        "True,{0:.######},100,{1},Exclude,{2},{3},Medium (~4 m/z),",
                        mz,
                        z,
                        referenceRetentionTime,
                        rangeRetentionTime
                        ));
                }
                // AutoFlush is off and the writer is never closed, so this flush is what moves the
                // buffered rows into the stream.
                sw.Flush();
        }
    }
}
