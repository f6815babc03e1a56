/*
 * Builds minimal mzML documents as strings for tests. Param writes one cvParam, and DataArray
 * encodes numbers as base64 binary arrays tagged with their precision and compression.
 * Chromatogram and Spectrum wrap two such arrays into an MRM chromatogram or an MS1 or MS2
 * spectrum, and Mzml places both lists in one run. List counts and encodedLength are written as 0
 * whatever the content.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;

namespace MRMPROBS.Tests
{
    /// <summary>
    /// Pieces of the small mzML files the tests write
    /// </summary>
    internal static class TestFiles
    {
        /// <summary>
        /// unit is pasted inside the tag unchanged, so a non-empty value must begin with a space,
        /// as the callers' unitAccession strings do.
        /// </summary>
        internal static string Param(string accession, string value, string unit = "")
        {
            return "<cvParam cvRef=\"MS\" accession=\"" + accession + "\" value=\"" + value + "\"" + unit + "/>\n";
        }

        internal static string DataArray(string accession, string unit, double[] values, bool is64Bit, bool compressed)
        {
            // Values are written little-endian, 8 bytes as double or 4 bytes cast to float, which
            // loses precision in the 32-bit case.
            var size = is64Bit ? 8 : 4;
            var bytes = new byte[values.Length * size];
            for (var i = 0; i < values.Length; i++)
            {
                if (is64Bit)
                {
                    BinaryPrimitives.WriteDoubleLittleEndian(bytes.AsSpan(i * size), values[i]);
                }
                else
                {
                    BinaryPrimitives.WriteSingleLittleEndian(bytes.AsSpan(i * size), (float)values[i]);
                }
            }
            if (compressed)
            {
                var output = new MemoryStream();
                // The zlib stream must be disposed before ToArray so its final block is flushed;
                // ToArray still works after disposal closes the MemoryStream.
                using (var zlib = new ZLibStream(output, CompressionLevel.Optimal))
                {
                    zlib.Write(bytes, 0, bytes.Length);
                }
                bytes = output.ToArray();
            }
            // MS:1000523 and MS:1000521 mark 64- and 32-bit floats, MS:1000574 and MS:1000576 zlib
            // or no compression; accession names the kind of array.
            return "<binaryDataArray encodedLength=\"0\">\n" + Param(is64Bit ? "MS:1000523" : "MS:1000521", "")
                + Param(compressed ? "MS:1000574" : "MS:1000576", "") + Param(accession, "", unit)
                + "<binary>" + Convert.ToBase64String(bytes) + "</binary>\n</binaryDataArray>\n";
        }

        /// <summary>
        /// A chromatogram of an MRM transition, retention times in minutes
        /// </summary>
        internal static string Chromatogram(int index, double precursorMz, double productMz, double[] retentionTimes, double[] intensities)
        {
            // Retention times become a time array (MS:1000595) in minutes (UO:0000031) and
            // intensities MS:1000515, both 64-bit and uncompressed; precursor and product m/z are
            // isolation window targets.
            return "<chromatogram index=\"" + index + "\" id=\"SRM " + index + "\" defaultArrayLength=\"" + retentionTimes.Length + "\">\n"
                + "<precursor><isolationWindow>" + Param("MS:1000827", precursorMz.ToString(System.Globalization.CultureInfo.InvariantCulture)) + "</isolationWindow></precursor>\n"
                + "<product><isolationWindow>" + Param("MS:1000827", productMz.ToString(System.Globalization.CultureInfo.InvariantCulture)) + "</isolationWindow></product>\n"
                + "<binaryDataArrayList count=\"2\">\n" + DataArray("MS:1000595", " unitAccession=\"UO:0000031\"", retentionTimes, true, false)
                + DataArray("MS:1000515", "", intensities, true, false) + "</binaryDataArrayList>\n</chromatogram>\n";
        }

        /// <summary>
        /// A spectrum of the given MS level, an MS2 one with the isolation window target +- 10
        /// </summary>
        internal static string Spectrum(int index, int msLevel, double retentionTime, double targetMz, double[] mz, double[] intensities)
        {
            // MS1 spectra get no precursor; otherwise the window target is targetMz with lower and
            // upper offsets of 10, and InvariantCulture keeps a dot as the decimal separator.
            var precursor = msLevel == 1 ? "" : "<precursorList count=\"1\"><precursor><isolationWindow>" + Param("MS:1000827", targetMz.ToString(System.Globalization.CultureInfo.InvariantCulture))
                + Param("MS:1000828", "10") + Param("MS:1000829", "10") + "</isolationWindow></precursor></precursorList>\n";
            return "<spectrum index=\"" + index + "\" id=\"scan=" + index + "\" defaultArrayLength=\"" + mz.Length + "\">\n" + Param("MS:1000511", msLevel.ToString())
                + "<scanList count=\"1\"><scan>" + Param("MS:1000016", retentionTime.ToString(System.Globalization.CultureInfo.InvariantCulture), " unitAccession=\"UO:0000031\"") + "</scan></scanList>\n"
                + precursor + "<binaryDataArrayList count=\"2\">\n" + DataArray("MS:1000514", "", mz, true, false)
                + DataArray("MS:1000515", "", intensities, true, false) + "</binaryDataArrayList>\n</spectrum>\n";
        }

        internal static string Mzml(string spectra, string chromatograms)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<mzML xmlns=\"http://psi.hupo.org/ms/mzml\" version=\"1.1.0\">\n<run id=\"run\">\n"
                + "<spectrumList count=\"0\">\n" + spectra + "</spectrumList>\n<chromatogramList count=\"0\">\n" + chromatograms
                + "</chromatogramList>\n</run>\n</mzML>\n";
        }
    }
}
