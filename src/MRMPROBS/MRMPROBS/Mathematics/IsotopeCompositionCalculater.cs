using System;
using System.Collections.Generic;

namespace Zenronex.Altevio.RalsaBex
{
    public sealed class IsotopeCompositionCalculater
    {
        public CompoundPropertyBean GetNominalIsotopeProperty(string formula, int maxWeight, MolecularPropertyBean molecularProperty)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// The element isotope table
    /// </summary>
    public sealed class MolecularPropertyBean
    {
        public MolecularPropertyBean(string filePath)
        {
            throw new NotImplementedException();
        }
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
