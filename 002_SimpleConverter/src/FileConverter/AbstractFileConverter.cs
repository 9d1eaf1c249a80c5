/*
 * Base for per-format converters, holding the output sample rates and per-rate duration limits
 * that every converter reads.
 */
using System;
using System.Collections.Generic;

namespace SimpleConverter.FileConverter
{
    abstract class AbstractFileConverter
    {
        private const int FR_44100 = 44100;
        private const int FR_48000 = 48000;
        public static readonly int[] SAMPLE_RATE_OUTPUTS = new int[] { FR_44100, FR_48000 };
        /// <summary>
        /// Keyed by the same rates as SAMPLE_RATE_OUTPUTS. A rate added there without an entry here
        /// makes the converters' lookup throw KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<int, TimeSpan> MAXIMUN_TIME_SPANDS = new Dictionary<int, TimeSpan>()
        {
            { FR_44100, new TimeSpan(6, 0, 0) },
            { FR_48000, new TimeSpan(12, 0, 0) }
        };

        public abstract String FileExtension { get; }

        public abstract String FileTypeDescription { get; }

        public abstract void Convert(String inputFile, String outputDirectory, String outputfilename);
    }
}
