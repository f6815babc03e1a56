/*
 * Builds a nominal isotope pattern for a molecular formula. MolecularPropertyBean loads
 * per-element abundance vectors from a tab-separated table. IsotopeCompositionCalculater scans the
 * formula symbol by symbol and convolves a running profile with that element's vector once per
 * atom. The final profile is normalised to M and returned as a CompoundPropertyBean holding
 * IsotopeProfileElementBean entries. The table must be loaded before a formula is computed, since
 * the calculator reads only the bean's dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Zenronex.Altevio.RalsaBex
{
    public sealed class IsotopeCompositionCalculater
    {
        /// <summary>
        /// Nominal isotope profile of a formula such as "C6H12O6" or "(M)C12H26": M+k in percent of M for k = 0..maxWeight.
        /// An element missing from the table throws an ArgumentException.
        /// </summary>
        public CompoundPropertyBean GetNominalIsotopeProperty(string formula, int maxWeight, MolecularPropertyBean molecularProperty)
        {
            // The profile starts as all mass at M. Its length, maxWeight + 1, fixes how many
            // shifts survive every convolution.
            var profile = new double[maxWeight + 1];
            profile[0] = 1.0;
            // A leading "(M)" is skipped because its M would otherwise be parsed as an element and
            // fail the table lookup.
            var index = formula.StartsWith("(M)") ? 3 : 0;
            while (index < formula.Length)
            {
                // Characters that cannot start a symbol, such as brackets, spaces or stray digits,
                // are passed over.
                if (!char.IsUpper(formula[index]))
                {
                    index++;
                    continue;
                }
                var start = index;
                index++;
                while (index < formula.Length && char.IsLower(formula[index]))
                {
                    index++;
                }
                var element = formula.Substring(start, index - start);
                var countStart = index;
                while (index < formula.Length && char.IsDigit(formula[index]))
                {
                    index++;
                }
                // A symbol with no digits counts as one atom. In "C6H12O6" the digits after H give
                // 12. A count of 0 leaves the profile unchanged.
                var count = index > countStart ? int.Parse(formula.Substring(countStart, index - countStart)) : 1;
                if (!molecularProperty.IsotopeAbundances.ContainsKey(element))
                {
                    throw new ArgumentException("Unknown element " + element + " in " + formula);
                }
                var abundances = molecularProperty.IsotopeAbundances[element];
                for (var c = 0; c < count; c++)
                {
                    profile = Convolve(profile, abundances);
                }
            }
            var compound = new CompoundPropertyBean();
            for (var k = 0; k <= maxWeight; k++)
            {
                // Dividing by profile[0] expresses each level relative to M. For one carbon with
                // abundances {0.99, 0.01}, M+1 becomes 0.01 / 0.99 * 100 ≈ 1.01.
                compound.IsotopeProfile.Add(new IsotopeProfileElementBean() { RelativeAbundance = profile[k] / profile[0] * 100.0 });
            }
            return compound;
        }

        // distribution of one more atom added, truncated at the length of the profile
        private double[] Convolve(double[] profile, double[] abundances)
        {
            var result = new double[profile.Length];
            for (var k = 0; k < profile.Length; k++)
            {
                // Contributions past the last index are discarded. With maxWeight 1, an atom's M+2
                // isotope adds nothing.
                for (var shift = 0; shift < abundances.Length && k + shift < profile.Length; shift++)
                {
                    result[k + shift] += profile[k] * abundances[shift];
                }
            }
            return result;
        }
    }

    /// <summary>
    /// The element isotope table: a header line, then lines Element, NominalMassShift (0 = lightest isotope), Abundance (fraction), tab separated
    /// </summary>
    public sealed class MolecularPropertyBean
    {
        public MolecularPropertyBean(string filePath)
        {
            var lists = new Dictionary<string, List<double>>();
            var lines = File.ReadAllLines(filePath);
            // Starting at 1 skips the header. Lines with fewer than three tab fields, such as
            // blank ones, are ignored.
            for (var i = 1; i < lines.Length; i++)
            {
                var fields = lines[i].Split('\t');
                if (fields.Length < 3)
                {
                    continue;
                }
                var element = fields[0].Trim();
                // A non-integer shift or a malformed abundance makes Parse throw, which aborts the
                // whole load.
                var shift = int.Parse(fields[1], CultureInfo.InvariantCulture);
                if (!lists.ContainsKey(element))
                {
                    lists[element] = new List<double>();
                }
                // Pads with zeros up to the shift, so an element listed with shifts 0 and 2
                // becomes {a0, 0, a2}. A repeated shift overwrites the earlier value.
                while (lists[element].Count <= shift)
                {
                    lists[element].Add(0.0);
                }
                lists[element][shift] = double.Parse(fields[2], CultureInfo.InvariantCulture);
            }
            IsotopeAbundances = new Dictionary<string, double[]>();
            foreach (var pair in lists)
            {
                IsotopeAbundances[pair.Key] = pair.Value.ToArray();
            }
        }

        /// <summary>
        /// Abundances (fractions) by element symbol, indexed by the nominal mass shift from the lightest isotope
        /// </summary>
        public Dictionary<string, double[]> IsotopeAbundances { get; private set; }
    }

    public sealed class CompoundPropertyBean
    {
        public List<IsotopeProfileElementBean> IsotopeProfile { get; set; } = new List<IsotopeProfileElementBean>();
    }

    public sealed class IsotopeProfileElementBean
    {
        public double RelativeAbundance { get; set; }
    }
}
