// Stand-in for the RDAM vendor library: only the members MRMPROBS calls, reading a plain text file of its own.
//
// File format, one record a line, fields separated by tabs or spaces, numbers in invariant culture
// (dot as decimal separator), retention times in minutes, empty lines and lines starting with '#' ignored:
//
//   MEASUREMENT <name>                                   starts a measurement; the rest of the line is its name
//   FUNCTION <id> <name> <precursorMz> <productMz>       starts a function of the last measurement (name without blanks)
//   POINT <rtMin> <intensity>                            a point of the chromatogram of the last function
//   SCAN <rtMin> <mz>:<intensity> <mz>:<intensity> ...   a spectrum of the last function
//
// Measurements are indexed in file order. Get_BPC returns the POINT lines of a function as
// { scan index, retention time, product m/z, intensity }; RetrieveAllScans_Raw returns its SCAN lines,
// peaks sorted by m/z. Spectra are read from the first function of a measurement.
//
// Example:
//   # MRM data: one function a transition
//   MEASUREMENT QC 01
//   FUNCTION 1 Alanine 90.05 44.05
//   POINT 0.50 120
//   POINT 0.52 480.5
//   # scan data: the spectra in the first function
//   MEASUREMENT Sample 02
//   FUNCTION 1 scan 0 0
//   SCAN 0.50 90.05:1200 116.07:300
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Reifycs.RDAM
{
    public sealed class RDAMfileDataAccess : IDisposable
    {
        public RDAMfileDataAccess(string filePath)
        {
            this.Measurements = new List<RDAM_Measurement>();
            RDAM_Measurement measurement = null;
            RDAM_FunctionElem function = null;
            var separators = new char[] { ' ', '\t' };
            foreach (var line in File.ReadLines(filePath))
            {
                var text = line.Trim();
                if (text.Length == 0 || text[0] == '#')
                {
                    continue;
                }
                var fields = text.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                switch (fields[0])
                {
                    case "MEASUREMENT":
                        measurement = new RDAM_Measurement() { Name = text.Substring(fields[0].Length).Trim() };
                        this.Measurements.Add(measurement);
                        break;
                    case "FUNCTION":
                        function = new RDAM_FunctionElem()
                        {
                            FunctionId = int.Parse(fields[1], CultureInfo.InvariantCulture),
                            Name = fields[2],
                            PrecursorMz = ParseFloat(fields[3]),
                            ProductMz = ParseFloat(fields[4])
                        };
                        measurement.Functions.Add(function);
                        break;
                    case "POINT":
                        function.Points.Add(new double[] { double.Parse(fields[1], CultureInfo.InvariantCulture), double.Parse(fields[2], CultureInfo.InvariantCulture) });
                        break;
                    case "SCAN":
                        var peaks = new RDAM_PEAK_RAW[fields.Length - 2];
                        for (var i = 0; i < peaks.Length; i++)
                        {
                            var pair = fields[i + 2].Split(':');
                            peaks[i] = new RDAM_PEAK_RAW() { Mz = ParseFloat(pair[0]), SigInt = ParseFloat(pair[1]) };
                        }
                        Array.Sort(peaks, (a, b) => a.Mz.CompareTo(b.Mz));
                        function.Scans.Add(new RDAM_Spectrum() { RTmin = ParseFloat(fields[1]), Spect = peaks });
                        break;
                }
            }
        }

        public List<RDAM_Measurement> Measurements { get; private set; }

        public void Dispose()
        {
        }

        private static float ParseFloat(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    public sealed class RDAM_Measurement
    {
        public string Name { get; set; }
        public List<RDAM_FunctionElem> Functions { get; } = new List<RDAM_FunctionElem>();

        public RDAM_FunctionElem GetFunction(int functionId)
        {
            for (var i = 0; i < this.Functions.Count; i++)
            {
                if (this.Functions[i].FunctionId == functionId)
                {
                    return this.Functions[i];
                }
            }
            return null;
        }
    }

    public sealed class RDAM_FunctionElem
    {
        public int FunctionId { get; set; }
        public string Name { get; set; }
        public float PrecursorMz { get; set; }
        public float ProductMz { get; set; }

        // { retention time, intensity } of the POINT lines and the spectra of the SCAN lines
        internal List<double[]> Points { get; } = new List<double[]>();
        internal List<RDAM_Spectrum> Scans { get; } = new List<RDAM_Spectrum>();

        public List<double[]> Get_BPC()
        {
            var chromatogram = new List<double[]>();
            for (var i = 0; i < this.Points.Count; i++)
            {
                chromatogram.Add(new double[] { i, this.Points[i][0], this.ProductMz, this.Points[i][1] });
            }
            return chromatogram;
        }

        public List<RDAM_Spectrum> RetrieveAllScans_Raw()
        {
            return this.Scans;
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
