/*
 * Fixed map from integer keys to message texts, captions and path punctuation, filled once when
 * the class is first used. GetString reads it through the dictionary indexer, so a key that is not
 * listed raises KeyNotFoundException instead of returning null.
 */
using System.Collections.Generic;
using System.IO;

namespace Zenronex.Altevio.RalsaBex
{
    /// <summary>
    /// Texts of the program by key
    /// </summary>
    public static class StringTable
    {
        /// <summary>
        /// The separator entry takes Path.DirectorySeparatorChar at run time, so it differs between
        /// operating systems; every other entry is a literal.
        /// </summary>
        private static readonly Dictionary<int, string> strings = new Dictionary<int, string>
        {
            { -421173489, Path.DirectorySeparatorChar.ToString() },
            { -421171400, "_" },
            { -421175069, "." },
            { -421173269, "Analysis has been finished." },
            { -421174150, "Peak processing has been finished." },
            { -421180317, "The library has been made from the reference file." },
            { -421173308, "Information" },
            { -421173327, "Analysis has been cancelled." },
            { -421173353, "Cancelled" },
            { -421170977, "File name" },
            { -421180369, "Class" },
            { -421172198, "N.D." },
            { -421180386, "Some included metabolites have no internal standard; their values are not normalized. Continue?" },
            { -421175185, "Question" },
            { -421172484, "Warning" },
            { -421174120, "Analytical order have been duplicated in this project." },
            { -421173987, "Analytical order of sample is smaller than qulity control sample." },
            { -421173860, "Analytical order of sample is larger than qulity control sample." },
            { -421168615, "This project must contain two quality control samples." }
        };

        /// <summary>
        /// Lookup only; callers have no way to add or change entries.
        /// </summary>
        public static string GetString(int key)
        {
            return strings[key];
        }
    }
}
