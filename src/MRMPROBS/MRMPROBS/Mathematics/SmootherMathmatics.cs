/*
 * One-dimensional curve fitting. Lowess computes a robust local-linear trend of y over x, Spline
 * derives the second derivatives of the cubic spline through given knots, and Splint evaluates
 * that spline at a query point. Each public method sorts copies of its arrays through
 * GetSortedOrder and Reorder and maps results back to the caller's order. Spline's result
 * therefore lines up index for index with the x and y it was given, which is the form Splint
 * expects for y2 alongside those same arrays. No state is kept between calls.
 */
using System;

namespace Zenronex.Altevio.RalsaBex
{
    /// <summary>
    /// LOWESS trend and cubic spline through it; x need not be sorted, results keep the input order
    /// </summary>
    public sealed class SmootherMathmatics
    {
        /// <summary>
        /// Robust locally weighted linear regression (Cleveland 1979): tricube weights over the nearest ceil(span * n) points,
        /// then the given number of robustness passes with bisquare weights of the residuals
        /// </summary>
        public double[] Lowess(double[] x, double[] y, double span, int iterations)
        {
            var n = x.Length;
            // Sorted copies let the window search assume ascending x. Fitted values are written
            // back through order at the end.
            var order = GetSortedOrder(x);
            var xs = Reorder(x, order);
            var ys = Reorder(y, order);
            var fitted = new double[n];
            if (n == 0)
            {
                return fitted;
            }
            // The window is span times n rounded up, clamped to [2, n]. Span 0.3 with n 10 gives 3
            // points; span 0.05 with n 10 gives 1, which is raised to 2.
            var pointCount = (int)Math.Ceiling(span * n);
            if (pointCount < 2)
            {
                pointCount = 2;
            }
            if (pointCount > n)
            {
                pointCount = n;
            }
            // range scales the later test that decides whether the local x spread is too small for
            // a slope.
            var range = xs[n - 1] - xs[0];
            var robustWeights = new double[n];
            for (var i = 0; i < n; i++)
            {
                robustWeights[i] = 1.0;
            }
            var fit = new double[n];
            var weights = new double[n];
            // This runs iterations + 1 fits: the first with unit robustness weights, each later
            // one reweighted from the previous residuals.
            for (var iteration = 0; iteration <= iterations; iteration++)
            {
                // left restarts each pass but only moves forward within one, because the
                // nearest-point window shifts right as i grows over sorted x.
                var left = 0;
                for (var i = 0; i < n; i++)
                {
                    // slide the window of the nearest points; h is the distance to the farthest of them
                    while (left + pointCount < n && xs[i] - xs[left] > xs[left + pointCount] - xs[i])
                    {
                        left++;
                    }
                    // h reaches both ends of the window, so the point on the farther side lies at
                    // distance h and gets weight 0 from the 0.999 cut below.
                    var h = Math.Max(xs[i] - xs[left], xs[left + pointCount - 1] - xs[i]);
                    var sumWeight = 0.0;
                    var meanX = 0.0;
                    var meanY = 0.0;
                    for (var j = 0; j < n; j++)
                    {
                        var distance = Math.Abs(xs[j] - xs[i]);
                        var weight = 0.0;
                        // Points within 0.1% of h count fully, and points at 99.9% of h or more
                        // count not at all. Between them the tricube applies: r = 0.5 gives
                        // 0.875^3 ≈ 0.67.
                        if (distance <= 0.001 * h)
                        {
                            weight = 1.0;
                        }
                        else if (distance < 0.999 * h)
                        {
                            var ratio = distance / h;
                            weight = Math.Pow(1.0 - ratio * ratio * ratio, 3);
                        }
                        weights[j] = weight * robustWeights[j];
                        sumWeight += weights[j];
                        meanX += weights[j] * xs[j];
                        meanY += weights[j] * ys[j];
                    }
                    // If every weight is zero, for example when all neighbours received robustness
                    // weight 0, the point keeps its observed y.
                    if (sumWeight <= 0.0)
                    {
                        fit[i] = ys[i];
                        continue;
                    }
                    meanX /= sumWeight;
                    meanY /= sumWeight;
                    var sxx = 0.0;
                    var sxy = 0.0;
                    for (var j = 0; j < n; j++)
                    {
                        sxx += weights[j] * (xs[j] - meanX) * (xs[j] - meanX);
                        sxy += weights[j] * (xs[j] - meanX) * (ys[j] - meanY);
                    }
                    fit[i] = meanY;
                    // The slope is added only when the weighted x variance exceeds (0.001 *
                    // range)^2. Otherwise the fit stays the weighted mean, avoiding division by a
                    // near-zero sxx.
                    if (sxx / sumWeight > 0.001 * range * 0.001 * range)
                    {
                        fit[i] += sxy / sxx * (xs[i] - meanX);
                    }
                }
                // The last pass yields the result, so no new weights are computed after it.
                if (iteration == iterations)
                {
                    break;
                }

                // bisquare robustness weights from six times the median absolute residual;
                // when more than half the points are fitted exactly, the mean absolute residual stands for the median
                var residuals = new double[n];
                var meanResidual = 0.0;
                var meanAbsY = 0.0;
                for (var i = 0; i < n; i++)
                {
                    residuals[i] = Math.Abs(ys[i] - fit[i]);
                    meanResidual += residuals[i] / n;
                    meanAbsY += Math.Abs(ys[i]) / n;
                }
                var sortedResiduals = (double[])residuals.Clone();
                Array.Sort(sortedResiduals);
                // Even n averages the two middle residuals.
                var median = n % 2 == 1 ? sortedResiduals[n / 2] : 0.5 * (sortedResiduals[n / 2 - 1] + sortedResiduals[n / 2]);
                var cmad = 6.0 * median;
                if (cmad < 1e-7 * meanResidual)
                {
                    cmad = 6.0 * meanResidual;
                }
                // If even that scale is negligible next to the mean |y|, the fit counts as exact.
                // Later passes are skipped, and this pass's fit is returned.
                if (cmad <= 1e-7 * meanAbsY)
                {
                    break;
                }
                for (var i = 0; i < n; i++)
                {
                    var u = residuals[i] / cmad;
                    // For the bisquare, a residual of half cmad gets (1 - 0.25)^2 = 0.5625. One at
                    // cmad or beyond gets 0 and drops out of the next fit.
                    robustWeights[i] = u < 1.0 ? (1.0 - u * u) * (1.0 - u * u) : 0.0;
                }
            }
            for (var i = 0; i < n; i++)
            {
                fitted[order[i]] = fit[i];
            }
            return fitted;
        }

        /// <summary>
        /// Second derivatives of the cubic spline through (x, y) (Numerical Recipes 'spline');
        /// an end derivative of 0.99e30 or more means a natural end
        /// </summary>
        public double[] Spline(double[] x, double[] y, double yp1, double ypn)
        {
            var n = x.Length;
            var result = new double[n];
            // Fewer than two knots give all-zero second derivatives, or an empty array.
            if (n < 2)
            {
                return result;
            }
            var order = GetSortedOrder(x);
            var xs = Reorder(x, order);
            var ys = Reorder(y, order);
            var y2 = new double[n];
            var u = new double[n];
            // A finite yp1 clamps the left slope. Otherwise y2[0] and u[0] stay 0, which sets zero
            // curvature at the left end.
            if (yp1 < 0.99e30)
            {
                y2[0] = -0.5;
                u[0] = (3.0 / (xs[1] - xs[0])) * ((ys[1] - ys[0]) / (xs[1] - xs[0]) - yp1);
            }
            // Forward sweep of the tridiagonal solve, where y2 holds elimination factors and u the
            // modified right-hand sides. Knots need distinct x, since equal neighbours divide by
            // zero.
            for (var i = 1; i < n - 1; i++)
            {
                var sig = (xs[i] - xs[i - 1]) / (xs[i + 1] - xs[i - 1]);
                var p = sig * y2[i - 1] + 2.0;
                y2[i] = (sig - 1.0) / p;
                u[i] = (ys[i + 1] - ys[i]) / (xs[i + 1] - xs[i]) - (ys[i] - ys[i - 1]) / (xs[i] - xs[i - 1]);
                u[i] = (6.0 * u[i] / (xs[i + 1] - xs[i - 1]) - sig * u[i - 1]) / p;
            }
            var qn = 0.0;
            var un = 0.0;
            // With a natural right end, qn and un stay 0, so y2[n - 1] becomes 0.
            if (ypn < 0.99e30)
            {
                qn = 0.5;
                un = (3.0 / (xs[n - 1] - xs[n - 2])) * (ypn - (ys[n - 1] - ys[n - 2]) / (xs[n - 1] - xs[n - 2]));
            }
            y2[n - 1] = (un - qn * u[n - 2]) / (qn * y2[n - 2] + 1.0);
            // Back substitution turns the stored factors into the second derivatives.
            for (var k = n - 2; k >= 0; k--)
            {
                y2[k] = y2[k] * y2[k + 1] + u[k];
            }
            // Results are written back in the caller's order so the array pairs with the unsorted
            // x and y.
            for (var i = 0; i < n; i++)
            {
                result[order[i]] = y2[i];
            }
            return result;
        }

        /// <summary>
        /// Value of the spline at xq (Numerical Recipes 'splint'); outside the knots the spline goes on as a straight line
        /// with the slope it has at its end
        /// </summary>
        public double Splint(double[] x, double[] y, double[] y2, double xq)
        {
            var n = x.Length;
            // This sorts on every call. y2 must come from Spline on the same x and y so its
            // entries reorder consistently.
            var order = GetSortedOrder(x);
            var xs = Reorder(x, order);
            var ys = Reorder(y, order);
            var y2s = Reorder(y2, order);
            // A single knot gives a constant. An empty x throws at the first index below.
            if (n == 1)
            {
                return ys[0];
            }
            if (xq <= xs[0])
            {
                var h = xs[1] - xs[0];
                // This is the derivative of the first interval's cubic at its left knot (a = 1, b
                // = 0), so the extension continues the spline's slope in a straight line.
                var slope = (ys[1] - ys[0]) / h - h * (2.0 * y2s[0] + y2s[1]) / 6.0;
                return ys[0] + slope * (xq - xs[0]);
            }
            if (xq >= xs[n - 1])
            {
                var h = xs[n - 1] - xs[n - 2];
                var slope = (ys[n - 1] - ys[n - 2]) / h + h * (y2s[n - 2] + 2.0 * y2s[n - 1]) / 6.0;
                return ys[n - 1] + slope * (xq - xs[n - 1]);
            }
            var klo = 0;
            var khi = n - 1;
            // Bisection brackets xq between klo and khi. Knots {0, 1, 2, 3} with xq 1.5 end with
            // klo 1 and khi 2.
            while (khi - klo > 1)
            {
                var k = (khi + klo) / 2;
                if (xs[k] > xq)
                {
                    khi = k;
                }
                else
                {
                    klo = k;
                }
            }
            var width = xs[khi] - xs[klo];
            var a = (xs[khi] - xq) / width;
            var b = (xq - xs[klo]) / width;
            // a and b are the linear weights of the two knots and sum to 1. The y2 term adds the
            // cubic correction, which vanishes at both knots.
            return a * ys[klo] + b * ys[khi] + ((a * a * a - a) * y2s[klo] + (b * b * b - b) * y2s[khi]) * (width * width) / 6.0;
        }

        private int[] GetSortedOrder(double[] x)
        {
            var keys = (double[])x.Clone();
            var order = new int[x.Length];
            for (var i = 0; i < order.Length; i++)
            {
                order[i] = i;
            }
            // Array.Sort with a keys array permutes order alongside the keys. The sort is
            // unstable, so tied x values may come out in any relative order.
            Array.Sort(keys, order);
            return order;
        }

        private double[] Reorder(double[] values, int[] order)
        {
            var reordered = new double[order.Length];
            for (var i = 0; i < order.Length; i++)
            {
                reordered[i] = values[order[i]];
            }
            return reordered;
        }
    }
}
