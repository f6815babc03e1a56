/*
 * Checks the mzML reader on one small file built as text. The file holds two spectra, one at MS
 * level 1 and one at level 2 with an isolation window. It also holds two chromatograms, one
 * without and one with precursor and product m/z. Because the file mixes seconds with minutes and
 * gives peaks out of m/z order, the tests show that times come back in minutes and that spectrum
 * peaks come back sorted by m/z with their intensities kept beside them. Both tests write the same
 * file and read it through a disposable reader.
 */
using System;
using System.IO;
using Xunit;
using Zenronex.Altevio.RalsaBex;

namespace MRMPROBS.Tests
{
    public sealed class DataAccessTests : IDisposable
    {
        /// <summary>
        /// Unit attributes appended to a parameter or data array; values marked in seconds must be
        /// converted, while those marked in minutes are kept as they are.
        /// </summary>
        private const string Seconds = " unitCvRef=\"UO\" unitAccession=\"UO:0000010\" unitName=\"second\"";
        private const string Minutes = " unitCvRef=\"UO\" unitAccession=\"UO:0000031\" unitName=\"minute\"";

        /// <summary>
        /// GetTempFileName creates an empty file at once; WriteMzml overwrites it and Dispose
        /// removes it after each test.
        /// </summary>
        private readonly string path = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(this.path);
        }

        [Fact]
        public void MzmlChromatogramsHaveTransitionMzAndTimesInMinutes()
        {
            WriteMzml();
            using (var dataAccess = new MZML_DataAccess(this.path))
            {
                var chromatograms = dataAccess.GetAllMZML_Chromatogram();
                Assert.Equal(2, chromatograms.Count);
                var tic = chromatograms[0];
                // The TIC chromatogram has no precursor or product element, so both m/z values
                // read as 0.
                Assert.Equal(0f, tic.PrecursorMz);
                Assert.Equal(0f, tic.ProductMz);
                // 30 and 90 seconds become 0.5 and 1.5 minutes.
                Assert.Equal(new[] { 0.5, 1.5 }, new[] { tic.ChromatogramList[0].RetentionTime, tic.ChromatogramList[1].RetentionTime });
                Assert.Equal(new[] { 100.0, 250.5 }, new[] { tic.ChromatogramList[0].Intensity, tic.ChromatogramList[1].Intensity });
                var srm = chromatograms[1];
                Assert.Equal(90.05f, srm.PrecursorMz);
                Assert.Equal(44.05f, srm.ProductMz);
                // Times already given in minutes pass through unchanged.
                Assert.Equal(new[] { 0.25, 0.75 }, new[] { srm.ChromatogramList[0].RetentionTime, srm.ChromatogramList[1].RetentionTime });
                Assert.Equal(new[] { 12.5, 48.0 }, new[] { srm.ChromatogramList[0].Intensity, srm.ChromatogramList[1].Intensity });
            }
        }

        [Fact]
        public void MzmlSpectraHaveLevelIsolationWindowAndPeaksSortedByMz()
        {
            WriteMzml();
            using (var dataAccess = new MZML_DataAccess(this.path))
            {
                var spectra = dataAccess.GetAllMZML_Spectrum();
                Assert.Equal(2, spectra.Count);
                var ms1 = spectra[0];
                Assert.Equal(1, ms1.MsLevel);
                // The scan time of 6 seconds is 6 / 60 = 0.1 minute; the comparison to 12 decimals
                // allows for floating-point rounding.
                Assert.Equal(0.1, ms1.RetentionTime, 12);
                // A spectrum without a precursor has an isolation window of 0 to 0.
                Assert.Equal(0f, ms1.IsolationWindowLowerMz);
                Assert.Equal(0f, ms1.IsolationWindowUpperMz);
                Assert.Equal(new[] { 100.25, 200.5 }, new[] { ms1.SpectrumList[0].Mz, ms1.SpectrumList[1].Mz });
                Assert.Equal(new[] { 1.0, 2.0 }, new[] { ms1.SpectrumList[0].Intensity, ms1.SpectrumList[1].Intensity });
                var ms2 = spectra[1];
                Assert.Equal(2, ms2.MsLevel);
                Assert.Equal(0.2, ms2.RetentionTime, 12);
                // A window centre of 400 with 12.5 below and 12.5 above gives 387.5 to 412.5.
                Assert.Equal(387.5f, ms2.IsolationWindowLowerMz);
                Assert.Equal(412.5f, ms2.IsolationWindowUpperMz);
                // Peaks written as 150, 50 with intensities 3, 7 come back as 50, 150 with 7, 3,
                // so the intensities move with their m/z when sorted.
                Assert.Equal(new[] { 50.0, 150.0 }, new[] { ms2.SpectrumList[0].Mz, ms2.SpectrumList[1].Mz });
                Assert.Equal(new[] { 7.0, 3.0 }, new[] { ms2.SpectrumList[0].Intensity, ms2.SpectrumList[1].Intensity });
            }
        }

        private void WriteMzml()
        {
            var isolation = "<isolationWindow>" + TestFiles.Param("MS:1000827", "400") + TestFiles.Param("MS:1000828", "12.5") + TestFiles.Param("MS:1000829", "12.5") + "</isolationWindow>";
            // The level 1 spectrum's m/z array is in descending order and its scan time in
            // seconds, while the SRM chromatogram's times are in minutes, so the file mixes both
            // units and both array orders.
            File.WriteAllText(this.path, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n"
                + "<mzML xmlns=\"http://psi.hupo.org/ms/mzml\" version=\"1.1.0\">\n<run id=\"run\">\n<spectrumList count=\"2\">\n"
                + "<spectrum index=\"0\" id=\"scan=1\" defaultArrayLength=\"2\">\n" + TestFiles.Param("MS:1000511", "1")
                + "<scanList count=\"1\"><scan>" + TestFiles.Param("MS:1000016", "6", Seconds) + "</scan></scanList>\n"
                + "<binaryDataArrayList count=\"2\">\n" + TestFiles.DataArray("MS:1000514", "", new[] { 200.5, 100.25 }, true, false)
                + TestFiles.DataArray("MS:1000515", "", new[] { 2.0, 1.0 }, false, false) + "</binaryDataArrayList>\n</spectrum>\n"
                + "<spectrum index=\"1\" id=\"scan=2\" defaultArrayLength=\"2\">\n" + TestFiles.Param("MS:1000511", "2")
                + "<scanList count=\"1\"><scan>" + TestFiles.Param("MS:1000016", "0.2", Minutes) + "</scan></scanList>\n"
                + "<precursorList count=\"1\"><precursor>" + isolation + "</precursor></precursorList>\n"
                + "<binaryDataArrayList count=\"2\">\n" + TestFiles.DataArray("MS:1000514", "", new[] { 150.0, 50.0 }, false, false)
                + TestFiles.DataArray("MS:1000515", "", new[] { 3.0, 7.0 }, true, false) + "</binaryDataArrayList>\n</spectrum>\n"
                + "</spectrumList>\n<chromatogramList count=\"2\">\n"
                + "<chromatogram index=\"0\" id=\"TIC\" defaultArrayLength=\"2\">\n<binaryDataArrayList count=\"2\">\n"
                + TestFiles.DataArray("MS:1000595", Seconds, new[] { 30.0, 90.0 }, false, false)
                + TestFiles.DataArray("MS:1000515", "", new[] { 100.0, 250.5 }, false, false) + "</binaryDataArrayList>\n</chromatogram>\n"
                + "<chromatogram index=\"1\" id=\"SRM\" defaultArrayLength=\"2\">\n"
                + "<precursor><isolationWindow>" + TestFiles.Param("MS:1000827", "90.05") + "</isolationWindow></precursor>\n"
                + "<product><isolationWindow>" + TestFiles.Param("MS:1000827", "44.05") + "</isolationWindow></product>\n"
                + "<binaryDataArrayList count=\"2\">\n" + TestFiles.DataArray("MS:1000595", Minutes, new[] { 0.25, 0.75 }, true, true)
                + TestFiles.DataArray("MS:1000515", "", new[] { 12.5, 48.0 }, true, false) + "</binaryDataArrayList>\n</chromatogram>\n"
                + "</chromatogramList>\n</run>\n</mzML>\n");
        }
    }
}
