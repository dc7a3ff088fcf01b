/*
 * Tests the inclusion-list writers through the same lookup the host uses: by contract name and by
 * Name metadata. Each test builds peak dictionaries and runs the chosen writer into a memory
 * stream. It then compares the ASCII text of the stream with the expected table, line by line.
 * Every write runs under the de-DE culture, which uses a comma as its decimal separator. Any
 * number formatted with the current culture would therefore show up as a mismatch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace AgilentTargetedMsmsExport.Tests {
    public class InclusionListWriterTests {
        // Found as the host finds them: through MEF, by contract name and Name metadata.
        static string Write(string name, params IDictionary<string, object>[] peaks) {
            var catalog = new AssemblyCatalog(typeof(AgilentTargetedMsmsTable).Assembly);
            using (var container = new CompositionContainer(catalog)) {
                var writer = container
                    .GetExports<Action<IEnumerable<IDictionary<string, object>>, Stream>, IDictionary<string, object>>(
                        "Nonlinear.Rothbury.Lcms.InclusionListWriter")
                    .Single(e => (string) e.Metadata["Name"] == name).Value;
                var previous = CultureInfo.CurrentCulture;
                // The previous culture is restored in finally, so a failing writer cannot leave
                // de-DE in place for other tests.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                try {
                    var stream = new MemoryStream();
                    writer(peaks, stream);
                    // The stream is still writable, so the writer has not disposed the stream it
                    // was given.
                    Assert.True(stream.CanWrite);
                    return System.Text.Encoding.ASCII.GetString(stream.ToArray());
                } finally {
                    CultureInfo.CurrentCulture = previous;
                }
            }
        }

        static IDictionary<string, object> Peak(double mz, object z, double min, double max, double reference) {
            return new Dictionary<string, object> {
                { "id", "p" }, { "mz", mz }, { "z", z },
                { "minimumRetentionTime", TimeSpan.FromMinutes(min) },
                { "maximumRetentionTime", TimeSpan.FromMinutes(max) },
                { "referenceRetentionTime", TimeSpan.FromMinutes(reference) }
            };
        }

        /// <summary>
        /// The expected delta time is the larger distance from the reference time to either bound:
        /// for the first peak, 11−10=1 beats 10−9.5=0.5; for the second, 12.5−10.5=2 beats
        /// 13−12.5=0.5.
        /// </summary>
        static readonly IDictionary<string, object>[] Peaks = {
            Peak(445.1234567, 2, 9.5, 11, 10),
            Peak(300.5, 1, 10.5, 13, 12.5)
        };

        static string Lines(params string[] lines) {
            // Every line, including the last, ends with Environment.NewLine, so the expected text
            // ends with a line break.
            return string.Concat(lines.Select(l => l + Environment.NewLine));
        }

        [Fact]
        public void TargetedTableWritesHeaderAndOneRowPerPeak() {
            Assert.Equal(Lines(
                "TargetedMSMSTable",
                "On,Prec. m/z,Z,Ret. time (min),Delta ret. time (min),Iso. width,Collision energy,Acquisition time (ms/spec)",
                "True,445.1234567,2,10,1,Medium (~4 m/z),,",
                "True,300.5,1,12.5,2,Medium (~4 m/z),,"),
                Write("[Beta] Agilent Targeted MSMS Table", Peaks));
        }

        [Fact]
        public void ExcludeTableWritesHeaderAndOneRowPerPeak() {
            Assert.Equal(Lines(
                "AutoPreferredExcludeMSMSTable",
                "On,Prec. m/z,Delta m/z (ppm),Z,Prec. Type,Ret. time (min),Delta ret. time (min),Iso. width,Collision energy",
                "True,445.123457,100,2,Exclude,10,1,Medium (~4 m/z),",
                "True,300.5,100,1,Exclude,12.5,2,Medium (~4 m/z),"),
                Write("[Beta] Agilent Exclude MSMS Table", Peaks));
        }

        [Fact]
        public void NullValueThrowsElementNotFound() {
            var e = Assert.Throws<InvalidOperationException>(
                () => Write("[Beta] Agilent Targeted MSMS Table", Peak(445.1, null, 9, 11, 10)));
            // A null value is reported as if the key were absent, and the message names that key.
            Assert.Equal("Element: z not found", e.Message);
        }
    }
}
