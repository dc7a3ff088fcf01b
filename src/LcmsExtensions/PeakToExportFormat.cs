/*
 * Typed lookups on peak dictionaries plus the key names the exporters read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace LcmsExtensions {
    static class DictionaryExtensions {
        /// <summary>
        /// A key present with a null value throws InvalidOperationException naming the key; a
        /// missing key is left to the dictionary's indexer.
        /// </summary>
        internal static T Get<T>(this IDictionary<string, object> hit, string name) {
            object v;
            v = hit[name];
            if (v == null) {
                string msg = string.Format(
                    CultureInfo.CurrentCulture, "Element: {0} not found", name
                    );
                throw new InvalidOperationException(msg);
            }
            // Unboxing needs the exact stored type, so an int stored where double is asked throws
            // InvalidCastException.
            return (T) v;
        }

        /// <summary>
        /// Only a null stored value yields defaultValue.
        /// </summary>
        internal static T Get<T>(this IDictionary<string, object> hit, string name, T defaultValue) {
            object v;
            v = hit[name];
            if (v == null) {
                return defaultValue;
            }
            return (T) v;
        }
    }

    /// <summary>
    /// Exporters expect TimeSpan under the time keys, double under mz, int under z.
    /// </summary>
    public static class PeakToExportFormat {
        internal const string Id = "id";
        internal const string Mz = "mz";
        internal const string Z = "z";
        internal const string MinimumRetentionTime = "minimumRetentionTime";
        internal const string MaximumRetentionTime = "maximumRetentionTime";
        internal const string ReferenceRetentionTime = "referenceRetentionTime";
    }
}
