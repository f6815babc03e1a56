using System;
using System.Collections.Generic;

namespace Zenronex.Altevio.RalsaBex
{
    public sealed class Alignment
    {
        public List<double[]> CorrelationOptimizedWarping(int minSlack, int maxSlack, int segmentSize, List<double[]> referenceChromatogram,
            List<double[]> sampleChromatogram, BorderLimit borderLimit)
        {
            throw new NotImplementedException();
        }
    }
}
