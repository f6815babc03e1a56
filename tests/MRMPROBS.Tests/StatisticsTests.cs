/*
 * Checks numeric routines against data whose answers are known in closed form. The cases cover
 * LOWESS fitting of a line with one outlier, cubic spline interpolation at and beyond knots, and
 * principal component analysis with centring or auto-scaling. They also cover nominal isotope
 * profiles computed from an element isotope table read from disk.
 */
using System;
using System.IO;
using Xunit;
using Zenronex.Altevio.RalsaBex;

namespace MRMPROBS.Tests
{
    public class StatisticsTests
    {
        [Fact]
        public void LowessOfALineWithAnOutlierStaysOnTheLineInInputOrder()
        {
            var x = new double[20];
            var y = new double[20];
            for (var i = 0; i < 20; i++)
            {
                // Because 7 and 20 share no factor, (i·7) % 20 visits each of 0 to 19 once in
                // scrambled order, so the fit must come back in input order, not sorted by x.
                x[i] = (i * 7) % 20;
                y[i] = 2.0 * x[i] + 1.0;
            }
            var outlier = Array.IndexOf(x, 10.0);
            y[outlier] += 50.0;

            // The asserts require the point at x = 10, raised 50 above the line, to leave the fit
            // on y = 2x + 1 to six decimals.
            var fitted = new SmootherMathmatics().Lowess(x, y, 0.4, 3);

            for (var i = 0; i < 20; i++)
            {
                Assert.Equal(2.0 * x[i] + 1.0, fitted[i], 6);
            }
        }

        [Fact]
        public void SplineGoesThroughItsKnots()
        {
            var x = new double[] { 1, 2, 4, 7, 8 };
            var y = new double[] { 3, 1, 4, 1, 5 };
            var smoother = new SmootherMathmatics();
            // double.MaxValue for both end slopes asks for natural end conditions, which is why
            // the second derivatives at the first and last knot must be zero.
            var y2 = smoother.Spline(x, y, double.MaxValue, double.MaxValue);

            for (var i = 0; i < x.Length; i++)
            {
                Assert.Equal(y[i], smoother.Splint(x, y, y2, x[i]), 9);
            }
            Assert.Equal(0.0, y2[0], 12);
            Assert.Equal(0.0, y2[4], 12);
        }

        [Fact]
        public void SplineOfAStraightLineIsTheLineBetweenAndOutsideTheKnots()
        {
            var x = new double[] { 1, 3, 4, 8 };
            var y = new double[] { 2, 6, 8, 16 };
            var smoother = new SmootherMathmatics();
            var y2 = smoother.Spline(x, y, double.MaxValue, double.MaxValue);

            foreach (var xq in new double[] { 2.0, 3.5, 6.25, -1.0, 10.0 })
            {
                // For y = 2x every second derivative is zero, so interpolation between knots and
                // extension beyond them at -1 and 10 both give 2x.
                Assert.Equal(2.0 * xq, smoother.Splint(x, y, y2, xq), 9);
            }
        }

        [Fact]
        public void PcaPutsTheDominantDirectionOnTheFirstComponentWithItsVariance()
        {
            // variables 0 and 1 follow t along (1, 2); variable 2 follows e, uncorrelated with t
            var t = new double[] { -2.5, -1.5, -0.5, 0.5, 1.5, 2.5 };
            var e = new double[] { 1, -1, 0, 0, -1, 1 };
            var data = new double[6, 3];
            for (var i = 0; i < 6; i++)
            {
                data[i, 0] = 10 + t[i];
                data[i, 1] = 20 + 2 * t[i];
                data[i, 2] = 30 + e[i];
            }

            var result = new StatisticsMathematics().PrincipalComponentAnalysis(data, 2, 0, 0);

            // Centred rows are (t, 2t, e) with t and e uncorrelated (their products sum to 0), so
            // the first loading is (1, 2, 0)/√5 and row 5 scores (t + 4t)/√5 = √5·t.
            Assert.Equal(1 / Math.Sqrt(5), result.LoadingMatrix[0, 0], 6);
            Assert.Equal(2 / Math.Sqrt(5), result.LoadingMatrix[1, 0], 6);
            Assert.Equal(0.0, result.LoadingMatrix[2, 0], 6);
            Assert.Equal(Math.Sqrt(5) * t[5], result.ScoreMatrix[5, 0], 6);
            // Sums of squares, 5·Σt² = 5·17.5 = 87.5 along (1, 2) and Σe² = 4 for e, out of 91.5
            // in all, give these percentages.
            Assert.Equal(87.5 / 91.5 * 100, result.ContributionCollection[0], 4);
            Assert.Equal(4 / 91.5 * 100, result.ContributionCollection[1], 4);
        }

        [Fact]
        public void PcaAutoScalingEqualizesAVariableOfLargeScale()
        {
            var t = new double[] { -2.5, -1.5, -0.5, 0.5, 1.5, 2.5 };
            var e = new double[] { 1, -1, 0, 0, -1, 1 };
            var data = new double[6, 2];
            for (var i = 0; i < 6; i++)
            {
                data[i, 0] = 1000 * t[i];
                data[i, 1] = e[i];
            }
            var statistics = new StatisticsMathematics();

            var centered = statistics.PrincipalComponentAnalysis(data, 2, 0, 0);
            var autoScaled = statistics.PrincipalComponentAnalysis(data, 2, 0, 1);

            // Centred, 1000·t carries 17.5 million of the sum of squares against 4 for e; scaled
            // to unit variance, the two uncorrelated variables tie at 50% each.
            Assert.True(centered.ContributionCollection[0] > 99.99);
            Assert.Equal(50.0, autoScaled.ContributionCollection[0], 6);
            Assert.Equal(50.0, autoScaled.ContributionCollection[1], 6);
        }

        [Fact]
        public void NominalIsotopeProfileOfDodecaneHasMPlusOneNear13Percent()
        {
            var profile = GetProfile("(M)C12H26");

            Assert.Equal(100.0, profile.IsotopeProfile[0].RelativeAbundance, 9);
            Assert.Equal(13.28, profile.IsotopeProfile[1].RelativeAbundance, 2);
            // With 7 as the second argument the profile has 8 entries, index 0 being M at 100.
            Assert.Equal(8, profile.IsotopeProfile.Count);
        }

        [Fact]
        public void NominalIsotopeProfileWithChlorineHasChlorine37AtMPlusTwo()
        {
            var profile = GetProfile("C2H5Cl");

            // 37Cl / 35Cl = 0.2424 / 0.7576, plus a trace of 13C2
            Assert.Equal(32.01, profile.IsotopeProfile[2].RelativeAbundance, 2);
            // M+1 is small because only two carbons and five hydrogens add to it.
            Assert.Equal(2.22, profile.IsotopeProfile[1].RelativeAbundance, 2);
        }

        private static CompoundPropertyBean GetProfile(string formula)
        {
            // The table is read from Resources/ElementIsotopes.tsv beside the test binaries, so
            // that file has to be copied to the output directory.
            var table = new MolecularPropertyBean(Path.Combine(AppContext.BaseDirectory, "Resources", "ElementIsotopes.tsv"));
            return new IsotopeCompositionCalculater().GetNominalIsotopeProperty(formula, 7, table);
        }
    }
}
