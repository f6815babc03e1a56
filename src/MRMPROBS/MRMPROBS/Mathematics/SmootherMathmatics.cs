using System;

namespace Zenronex.Altevio.RalsaBex
{
    public sealed class SmootherMathmatics
    {
        public double[] Lowess(double[] x, double[] y, double span, int iterations)
        {
            throw new NotImplementedException();
        }

        public double[] Spline(double[] x, double[] y, double yp1, double ypn)
        {
            throw new NotImplementedException();
        }

        public double Splint(double[] x, double[] y, double[] y2, double xq)
        {
            throw new NotImplementedException();
        }
    }
}
