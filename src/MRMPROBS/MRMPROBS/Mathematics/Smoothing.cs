using System;
using System.Collections.Generic;

namespace Zenronex.Altevio.RalsaBex
{
    /// <summary>
    /// Smoothing of the intensities (index 3) of a chromatogram; the level is the half window
    /// </summary>
    public sealed class Smoothing
    {
        public List<double[]> SimpleMovingAverage(List<double[]> chromatogram, int smoothingLevel)
        {
            throw new NotImplementedException();
        }

        public List<double[]> LinearWeightedMovingAverage(List<double[]> chromatogram, int smoothingLevel)
        {
            throw new NotImplementedException();
        }

        public List<double[]> SavitxkyGolayFilter(List<double[]> chromatogram, int smoothingLevel)
        {
            throw new NotImplementedException();
        }

        public List<double[]> BinomialFilter(List<double[]> chromatogram, int smoothingLevel)
        {
            throw new NotImplementedException();
        }

        public List<double[]> LowessFilter(List<double[]> chromatogram, int smoothingLevel)
        {
            throw new NotImplementedException();
        }

        public List<double[]> LoessFilter(List<double[]> chromatogram, int smoothingLevel)
        {
            throw new NotImplementedException();
        }
    }
}
