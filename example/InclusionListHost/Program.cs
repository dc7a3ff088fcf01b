// Example host: a stand-in for the LC-MS analysis program that loads the plug-in. It finds the
// inclusion-list writers through MEF, as that program does, and runs one over a peaks CSV.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace InclusionListHost {
    static class Program {
        static int Main(string[] args) {
            // Loading by simple name finds the plug-in assembly on the host's probing path, and
            // the catalog then holds only that assembly's parts.
            var catalog = new AssemblyCatalog(Assembly.Load("AgilentTargetedMsmsExport"));
            using (var container = new CompositionContainer(catalog)) {
                // Each export is a delegate that takes the peaks and an output stream, with its
                // metadata as a dictionary; the Name and FileFilter entries are read from that
                // dictionary below.
                var writers = container
                    .GetExports<Action<IEnumerable<IDictionary<string, object>>, Stream>, IDictionary<string, object>>(
                        "Nonlinear.Rothbury.Lcms.InclusionListWriter")
                    .ToList();
                // A writer is looked up only when exactly three arguments are given, and the first
                // export whose Name matches is used; any other argument count leaves it null.
                var writer = args.Length == 3 ? writers.FirstOrDefault(w => (string) w.Metadata["Name"] == args[0]) : null;
                if (writer == null) {
                    if (args.Length == 3) {
                        Console.Error.WriteLine("No writer named " + args[0] + "; the writers are:");
                    } else if (args.Length > 0) {
                        Console.Error.WriteLine("Usage: InclusionListHost [<writer name> <peaks.csv> <output file>]");
                    }
                    foreach (var w in writers) {
                        Console.WriteLine(w.Metadata["Name"] + "\t" + w.Metadata["FileFilter"]);
                    }
                    // With no arguments the list of writers is the normal output and the exit code
                    // is 0; an unknown name or a wrong argument count prints the error and the
                    // list, then exits with 1.
                    return args.Length == 0 ? 0 : 1;
                }
                // The peaks are read completely before the output file is created, so a CSV that
                // fails to parse never creates or truncates the output file.
                var peaks = ReadPeaks(args[1]);
                try {
                    using (var stream = File.Create(args[2])) {
                        writer.Value(peaks, stream);
                    }
                } catch (InvalidOperationException e) {
                    Console.Error.WriteLine(e.Message);
                    return 1;
                }
                return 0;
            }
        }

        // The header names the keys; times are in minutes; an empty field is null.
        static List<IDictionary<string, object>> ReadPeaks(string path) {
            var lines = File.ReadAllLines(path);
            var keys = lines[0].Split(',');
            return lines.Skip(1).Where(l => l.Length > 0).Select(line => {
                // The line is split on every comma, with no quoting, so a field that contains a
                // comma shifts all later columns.
                var fields = line.Split(',');
                IDictionary<string, object> peak = new Dictionary<string, object>();
                for (var i = 0; i < keys.Length; i++) {
                    // Columns missing at the end of a line become null, and fields beyond the
                    // header are ignored; with header "id,mz,z" the line "p1,445.1" gives z =
                    // null.
                    peak[keys[i]] = i < fields.Length && fields[i].Length > 0 ? Parse(keys[i], fields[i]) : null;
                }
                return peak;
            }).ToList();
        }

        static object Parse(string key, string text) {
            switch (key) {
                case "id": return text;
                case "z": return int.Parse(text, CultureInfo.InvariantCulture);
                case "mz": return double.Parse(text, CultureInfo.InvariantCulture);
                // Any key other than id, z and mz is read as minutes, so "9.5" becomes 9 minutes
                // 30 seconds; invariant culture means '.' is always the decimal separator.
                default: return TimeSpan.FromMinutes(double.Parse(text, CultureInfo.InvariantCulture));
            }
        }
    }
}
