/*
 * Writes peaks as an Agilent targeted MS/MS CSV: a title line, a header, then one enabled row per
 * peak giving precursor m/z, charge, reference retention time and a symmetric delta. Peak fields
 * are read with Get using the PeakToExportFormat keys, and output is flushed into the caller's
 * stream at the end.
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
    public static class AgilentTargetedMsmsTable {
        [Export("Nonlinear.Rothbury.Lcms.InclusionListWriter")]
        [ExportMetadata("Name", "[Beta] Agilent Targeted MSMS Table")]
        [ExportMetadata("FileFilter", "[Beta] Agilent Targeted MSMS Table files (*.csv)|*.csv")]
        public static void Export(
                IEnumerable<IDictionary<string, object>> peaks,
                Stream stream
                ) {
        	// ASCII output with AutoFlush off, so rows accumulate in the writer's buffer until the
        	// final Flush.
        	StreamWriter sw = new StreamWriter(
                    stream,
                    Encoding.ASCII
                    ) {
                AutoFlush = false
                };

                // Write the header.
                sw.WriteLine("TargetedMSMSTable");
                sw.WriteLine("On,Prec. m/z,Z,Ret. time (min),Delta ret. time (min),Iso. width,Collision energy,Acquisition time (ms/spec)"); 
                foreach (var peak in peaks) {
                    double referenceRetentionTime, mz, minimumRetentionTime, maximumRetentionTime, rangeRetentionTime;
                    int z;
                    referenceRetentionTime = peak.Get<TimeSpan>(PeakToExportFormat.ReferenceRetentionTime).TotalMinutes;
                    mz = peak.Get<double>(PeakToExportFormat.Mz);

                    minimumRetentionTime = peak.Get<TimeSpan>(PeakToExportFormat.MinimumRetentionTime).TotalMinutes;
                    maximumRetentionTime = peak.Get<TimeSpan>(PeakToExportFormat.MaximumRetentionTime).TotalMinutes;
                    z = peak.Get<int>(PeakToExportFormat.Z);
                    // Larger of the two distances to the bounds: reference 5.0, bounds 4.2 and 5.3
                    // give max(0.3, 0.8) = 0.8 min.
                    rangeRetentionTime = Math.Max(maximumRetentionTime - referenceRetentionTime, referenceRetentionTime - minimumRetentionTime);

                    // Eight fields to match the header; m/z uses default formatting with no
                    // decimal limit, and the two trailing empty fields leave collision energy and
                    // acquisition time blank.
                    sw.WriteLine(string.Format(
                        CultureInfo.InvariantCulture,
                        "True,{0},{1},{2},{3},Medium (~4 m/z),,",
                        mz,
                        z,
                        referenceRetentionTime,
                        rangeRetentionTime
                        ));
                }
                // Without this flush, buffered rows would never reach the stream.
                sw.Flush();
        }
    }
}
