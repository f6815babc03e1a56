/*
 * Reads chromatograms and spectra from an mzML file through one FileStream that stays open from
 * construction until Dispose. Each public Get method rewinds the stream and scans the whole XML
 * with XmlReader. Every element of the requested name becomes a private MzmlEntry through
 * ReadEntry, which tracks the cvParam accessions inside it and hands each binary payload to
 * Decode. The Get methods then copy entries into the public result types: chromatograms as
 * retention time and intensity pairs with their m/z pair, spectra as m/z-sorted peaks with MS
 * level, retention time and isolation window. Times given in seconds are converted to minutes.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace Zenronex.Altevio.RalsaBex
{
    /// <summary>
    /// Reader of the chromatograms and spectra of an mzML file
    /// </summary>
    public sealed class MZML_DataAccess : IDisposable
    {
        private readonly FileStream stream;

        /// <summary>
        /// Opens the file read-only and keeps it for the life of the object; only Dispose closes
        /// it.
        /// </summary>
        public MZML_DataAccess(string filePath)
        {
            this.stream = File.OpenRead(filePath);
        }

        public List<MZML_Chromatogram> GetAllMZML_Chromatogram()
        {
            var chromatograms = new List<MZML_Chromatogram>();
            var entries = ReadEntries("chromatogram");
            for (var i = 0; i < entries.Count; i++)
            {
                var entry = entries[i];
                // The m/z values are narrowed from double to float here, while retention time and
                // intensity stay double.
                var chromatogram = new MZML_Chromatogram() { PrecursorMz = (float)entry.PrecursorMz, ProductMz = (float)entry.ProductMz };
                // One point per value of the time array, paired with the intensity at the same
                // index.
                for (var j = 0; j < entry.Times.Length; j++)
                {
                    chromatogram.ChromatogramList.Add(new MZML_ChromatogramPoint() { RetentionTime = entry.Times[j], Intensity = entry.Intensities[j] });
                }
                chromatograms.Add(chromatogram);
            }
            return chromatograms;
        }

        public List<MZML_Spectrum> GetAllMZML_Spectrum()
        {
            var spectra = new List<MZML_Spectrum>();
            var entries = ReadEntries("spectrum");
            for (var i = 0; i < entries.Count; i++)
            {
                var entry = entries[i];
                var spectrum = new MZML_Spectrum() { RetentionTime = entry.RetentionTime, MsLevel = entry.MsLevel };
                // The window is set only when a target m/z was read; otherwise both bounds stay 0.
                // Example: target 500.0 with offsets 0.5 and 0.5 gives 499.5 to 500.5.
                if (entry.PrecursorMz > 0)
                {
                    spectrum.IsolationWindowLowerMz = (float)(entry.PrecursorMz - entry.LowerOffset);
                    spectrum.IsolationWindowUpperMz = (float)(entry.PrecursorMz + entry.UpperOffset);
                }
                // peaks sorted by m/z for the binary search of the extraction
                Array.Sort(entry.Mzs, entry.Intensities);
                for (var j = 0; j < entry.Mzs.Length; j++)
                {
                    spectrum.SpectrumList.Add(new Spectrum() { Mz = entry.Mzs[j], Intensity = entry.Intensities[j] });
                }
                spectra.Add(spectrum);
            }
            return spectra;
        }

        /// <summary>
        /// After this the stream is closed, so a later Get call fails when it resets the position.
        /// </summary>
        public void Dispose()
        {
            this.stream.Dispose();
        }

        /// <summary>
        /// Reads every element of the given name (chromatogram or spectrum) in file order
        /// </summary>
        private List<MzmlEntry> ReadEntries(string elementName)
        {
            var entries = new List<MzmlEntry>();
            // Rewinding lets either Get method be called any number of times and in any order on
            // the same open stream.
            this.stream.Position = 0;
            // CloseInput false keeps the FileStream open when the reader is disposed, which the
            // next call depends on.
            using (var reader = XmlReader.Create(this.stream, new XmlReaderSettings() { CloseInput = false }))
            {
                while (reader.ReadToFollowing(elementName))
                {
                    // ReadSubtree limits ReadEntry to this one element. Disposing it leaves the
                    // outer reader on the element's end tag, so ReadToFollowing resumes after it
                    // and a nested element of the same name is not read a second time.
                    using (var subtree = reader.ReadSubtree())
                    {
                        entries.Add(ReadEntry(subtree));
                    }
                }
            }
            return entries;
        }

        private static MzmlEntry ReadEntry(XmlReader reader)
        {
            // These locals hold context while walking the element: section is the last precursor
            // or product element opened, and the array flags describe the binaryDataArray being
            // read.
            var entry = new MzmlEntry();
            var section = string.Empty;
            var arrayKind = string.Empty;
            var is64Bit = false;
            var isCompressed = false;
            var isSecond = false;
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                switch (reader.LocalName)
                {
                    case "precursor":
                    case "product":
                        section = reader.LocalName;
                        break;
                    // Each binaryDataArray starts over as 32-bit, uncompressed, of no known kind
                    // and not in seconds, so settings never carry from one array to the next.
                    case "binaryDataArray":
                        arrayKind = string.Empty;
                        is64Bit = false;
                        isCompressed = false;
                        isSecond = false;
                        break;
                    case "cvParam":
                        var accession = reader.GetAttribute("accession");
                        var value = reader.GetAttribute("value");
                        switch (accession)
                        {
                            // Numbers are parsed with the invariant culture, so a decimal point is
                            // read the same whatever the machine's locale.
                            case "MS:1000511": // ms level
                                entry.MsLevel = int.Parse(value, CultureInfo.InvariantCulture);
                                break;
                            case "MS:1000016": // scan start time
                                entry.RetentionTime = double.Parse(value, CultureInfo.InvariantCulture);
                                // The unit comes from this cvParam's own attributes; 90 in seconds
                                // becomes 1.5 minutes.
                                if (IsSecond(reader))
                                {
                                    entry.RetentionTime /= 60;
                                }
                                break;
                            case "MS:1000827": // isolation window target m/z
                                // A target m/z seen inside a product element is the product m/z;
                                // any other, including one before any precursor element, is taken
                                // as the precursor m/z.
                                if (section == "product")
                                {
                                    entry.ProductMz = double.Parse(value, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    entry.PrecursorMz = double.Parse(value, CultureInfo.InvariantCulture);
                                }
                                break;
                            case "MS:1000828": // isolation window lower offset
                                entry.LowerOffset = double.Parse(value, CultureInfo.InvariantCulture);
                                break;
                            case "MS:1000829": // isolation window upper offset
                                entry.UpperOffset = double.Parse(value, CultureInfo.InvariantCulture);
                                break;
                            // These cases only set encoding flags, and a binary element uses them
                            // only if it follows them within the same array.
                            case "MS:1000521":
                                is64Bit = false;
                                break;
                            case "MS:1000523":
                                is64Bit = true;
                                break;
                            case "MS:1000574":
                                isCompressed = true;
                                break;
                            case "MS:1000576":
                                isCompressed = false;
                                break;
                            // The three array kinds share one branch: the accession is remembered
                            // to route the decoded data, and the unit on the same cvParam decides
                            // whether times are in seconds.
                            case "MS:1000595":
                            case "MS:1000514":
                            case "MS:1000515":
                                arrayKind = accession;
                                isSecond = IsSecond(reader);
                                break;
                        }
                        break;
                    case "binary":
                        // ReadElementContentAsString consumes the whole binary element, including
                        // its end tag.
                        var values = Decode(reader.ReadElementContentAsString(), is64Bit, isCompressed);
                        // Data from an array with no recognized kind is decoded and then dropped.
                        if (arrayKind == "MS:1000595")
                        {
                            // Only the time array is rescaled, and only when its kind cvParam
                            // named seconds.
                            for (var i = 0; i < values.Length && isSecond; i++)
                            {
                                values[i] /= 60;
                            }
                            entry.Times = values;
                        }
                        else if (arrayKind == "MS:1000514")
                        {
                            entry.Mzs = values;
                        }
                        else if (arrayKind == "MS:1000515")
                        {
                            entry.Intensities = values;
                        }
                        break;
                }
            }
            return entry;
        }

        private static bool IsSecond(XmlReader reader)
        {
            return reader.GetAttribute("unitAccession") == "UO:0000010" || reader.GetAttribute("unitName") == "second";
        }

        /// <summary>
        /// Base64 of little-endian 32-bit or 64-bit floats, plain or zlib-compressed
        /// </summary>
        private static double[] Decode(string text, bool is64Bit, bool isCompressed)
        {
            var bytes = Convert.FromBase64String(text);
            // ZLibStream expects the zlib header and checksum around the deflate data.
            if (isCompressed)
            {
                using (var input = new MemoryStream(bytes))
                using (var zlib = new ZLibStream(input, CompressionMode.Decompress))
                using (var output = new MemoryStream())
                {
                    zlib.CopyTo(output);
                    bytes = output.ToArray();
                }
            }
            // Trailing bytes that do not fill a whole value are ignored: 10 bytes of 32-bit data
            // give 2 values, 12 bytes of 64-bit data give 1.
            var size = is64Bit ? 8 : 4;
            var values = new double[bytes.Length / size];
            for (var i = 0; i < values.Length; i++)
            {
                if (is64Bit)
                {
                    values[i] = BinaryPrimitives.ReadDoubleLittleEndian(bytes.AsSpan(i * size));
                }
                else
                {
                    values[i] = BinaryPrimitives.ReadSingleLittleEndian(bytes.AsSpan(i * size));
                }
            }
            return values;
        }

        private sealed class MzmlEntry
        {
            public int MsLevel;
            public double RetentionTime;
            public double PrecursorMz;
            public double ProductMz;
            public double LowerOffset;
            public double UpperOffset;
            /// <summary>
            /// Arrays start empty, so an entry with a missing array yields zero points or peaks
            /// instead of a null reference.
            /// </summary>
            public double[] Times = new double[0];
            public double[] Mzs = new double[0];
            public double[] Intensities = new double[0];
        }
    }

    public sealed class MZML_Chromatogram
    {
        public float PrecursorMz { get; set; }
        public float ProductMz { get; set; }
        public List<MZML_ChromatogramPoint> ChromatogramList { get; set; } = new List<MZML_ChromatogramPoint>();
    }

    public sealed class MZML_ChromatogramPoint
    {
        public double RetentionTime { get; set; }
        public double Intensity { get; set; }
    }

    public sealed class MZML_Spectrum
    {
        public double RetentionTime { get; set; }
        public int MsLevel { get; set; }
        public float IsolationWindowLowerMz { get; set; }
        public float IsolationWindowUpperMz { get; set; }
        public List<Spectrum> SpectrumList { get; set; } = new List<Spectrum>();
    }

    public sealed class Spectrum
    {
        public double Mz { get; set; }
        public double Intensity { get; set; }
    }
}
