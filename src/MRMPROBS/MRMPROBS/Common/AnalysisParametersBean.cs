namespace Zenronex.Altevio.RalsaBex
{
    /// <summary>
    /// Parameters of smoothing, peak detection, alignment and peak scoring
    /// </summary>
    public sealed class AnalysisParametersBean
    {
        /// <summary>
        /// Also the method that Smooth falls back to for any value it does not list.
        /// </summary>
        public SmoothingMethod SmoothingMethod { get; set; } = SmoothingMethod.LinearWeightedMovingAverage;
        public int SmoothingLevel { get; set; } = 1;
        public double MinimumDatapoints { get; set; } = 5;
        public double MinimumAmplitude { get; set; } = 1000;
        public double AmplitudeNoiseFactor { get; set; } = 4;
        public double SlopeNoiseFactor { get; set; } = 2;
        public double PeaktopNoiseFactor { get; set; } = 2;
        public double RtTolerance { get; set; } = 0.5;
        public double AmplitudeTolerance { get; set; } = 15;
        public double MinimumPosterior { get; set; } = 50;
        public bool AdvancedMode { get; set; }

        /// <summary>
        /// Segment length of the alignment in minutes
        /// </summary>
        public double SegmentParameter { get; set; } = 1;

        /// <summary>
        /// Smallest and largest change, in points, of the length of a segment when the alignment warps it
        /// </summary>
        public int MinSlackParameter { get; set; } = -10;
        /// <summary>
        /// With the defaults a segment may shrink or grow by up to 10 points.
        /// </summary>
        public int MaxSlackParameter { get; set; } = 10;
        /// <summary>
        /// Defaults to Fixed, the first member.
        /// </summary>
        public BorderLimit BorderLimit { get; set; }

        /// <summary>
        /// Analysis file of the alignment reference, -1 to choose it from the quality control files
        /// </summary>
        public int ReferenceFileID { get; set; } = -1;
        public int ColumnType { get; set; }
        public int PeakSelectionMode { get; set; }
        /// <summary>
        /// Defaults to Height, the first member.
        /// </summary>
        public ChromatogramQuantitativeMode QuantificationMode { get; set; }
        public bool BaselineCorrection { get; set; }
        public bool Deconvolution { get; set; }
    }
}
