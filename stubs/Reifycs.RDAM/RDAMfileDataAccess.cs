using System;
using System.Collections.Generic;

namespace Reifycs.RDAM
{
    public sealed class RDAMfileDataAccess : IDisposable
    {
        public RDAMfileDataAccess(string filePath)
        {
            throw new NotImplementedException();
        }

        public List<RDAM_Measurement> Measurements { get; private set; }

        public void Dispose()
        {
        }
    }

    public sealed class RDAM_Measurement
    {
        public string Name { get; set; }
        public List<RDAM_FunctionElem> Functions { get; } = new List<RDAM_FunctionElem>();

        public RDAM_FunctionElem GetFunction(int functionId)
        {
            throw new NotImplementedException();
        }
    }

    public sealed class RDAM_FunctionElem
    {
        public int FunctionId { get; set; }
        public string Name { get; set; }
        public float PrecursorMz { get; set; }
        public float ProductMz { get; set; }

        public List<double[]> Get_BPC()
        {
            throw new NotImplementedException();
        }

        public List<RDAM_Spectrum> RetrieveAllScans_Raw()
        {
            throw new NotImplementedException();
        }
    }

    public sealed class RDAM_Spectrum
    {
        public float RTmin { get; set; }
        public RDAM_PEAK_RAW[] Spect { get; set; }
    }

    public sealed class RDAM_PEAK_RAW
    {
        public float Mz { get; set; }
        public float SigInt { get; set; }
    }
}
