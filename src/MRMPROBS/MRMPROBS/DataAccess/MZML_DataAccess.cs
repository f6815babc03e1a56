using System;
using System.Collections.Generic;

namespace Zenronex.Altevio.RalsaBex
{
    /// <summary>
    /// Reader of the chromatograms and spectra of an mzML file
    /// </summary>
    public sealed class MZML_DataAccess : IDisposable
    {
        public MZML_DataAccess(string filePath)
        {
            throw new NotImplementedException();
        }

        public List<MZML_Chromatogram> GetAllMZML_Chromatogram()
        {
            throw new NotImplementedException();
        }

        public List<MZML_Spectrum> GetAllMZML_Spectrum()
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
        }
    }

    public sealed class MZML_Chromatogram
    {
        public float PrecursorMz { get; set; }
        public float ProductMz { get; set; }
        public List<MZML_ChromatogramPoint> ChromatogramList { get; set; } = new List<MZML_ChromatogramPoint>();
    }

    public sealed class MZML_ChromatogramPoint
    {
        public double RetentionTime { get; set; }
        public double Intensity { get; set; }
    }

    public sealed class MZML_Spectrum
    {
        public double RetentionTime { get; set; }
        public int MsLevel { get; set; }
        public float IsolationWindowLowerMz { get; set; }
        public float IsolationWindowUpperMz { get; set; }
        public List<Spectrum> SpectrumList { get; set; } = new List<Spectrum>();
    }

    public sealed class Spectrum
    {
        public double Mz { get; set; }
        public double Intensity { get; set; }
    }
}
