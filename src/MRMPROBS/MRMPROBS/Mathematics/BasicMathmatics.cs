using System;
using System.Collections.Generic;

namespace Zenronex.Altevio.RalsaBex
{
    public sealed class BasicMathmatics
    {
        public double Gravity(List<double[]> chromatogram, int xIndex, int yIndex)
        {
            throw new NotImplementedException();
        }

        public double Max(double[] values)
        {
            throw new NotImplementedException();
        }

        public double Min(double[] values)
        {
            throw new NotImplementedException();
        }

        public double Mean(double[] values)
        {
            throw new NotImplementedException();
        }

        public int GetNearestIndex(double[] values, double target)
        {
            throw new NotImplementedException();
        }
    }
}
