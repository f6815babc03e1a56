using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zenronex.Altevio.RalsaBex
{
    public sealed class PeakDetection
    {
        public ObservableCollection<DetectedPeakInformationBean> GetDetectedPeakInformationCollectionFromDifferentialBasedPeakDetectionAlgorithm(double minimumDatapoints,
            double minimumAmplitude, double amplitudeNoiseFactor, double slopeNoiseFactor, double peaktopNoiseFactor, List<double[]> chromatogram)
        {
            throw new NotImplementedException();
        }

        public ObservableCollection<DetectedPeakInformationBean> DataDependendPeakDetection(ObservableCollection<DetectedPeakInformationBean> referencePeaks,
            List<double[]> alignedChromatogram)
        {
            throw new NotImplementedException();
        }
    }
}
