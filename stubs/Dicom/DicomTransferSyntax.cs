// Stand-in for fo-dicom's DicomTransferSyntax and DicomUID (fo-dicom is not served by any
// registry here): the standard transfer syntaxes with their names and retired flags.
using System.Collections.Generic;
using System.Linq;

namespace Dicom
{
    public class DicomUID
    {
        public string UID { get; }
        public string Name { get; }

        /// <summary>
        /// This constructor is internal and takes only a UID and a name, unlike fo-dicom's public
        /// DicomUID constructor, which also takes a UID type.
        /// </summary>
        internal DicomUID(string uid, string name)
        {
            UID = uid;
            Name = name;
        }
    }

    public class DicomTransferSyntax
    {
        private static readonly List<DicomTransferSyntax> known = new List<DicomTransferSyntax>();

        public static readonly DicomTransferSyntax ImplicitVRLittleEndian = Add("1.2.840.10008.1.2", "Implicit VR Little Endian");
        public static readonly DicomTransferSyntax ExplicitVRLittleEndian = Add("1.2.840.10008.1.2.1", "Explicit VR Little Endian");
        public static readonly DicomTransferSyntax DeflatedExplicitVRLittleEndian = Add("1.2.840.10008.1.2.1.99", "Deflated Explicit VR Little Endian");
        public static readonly DicomTransferSyntax RLELossless = Add("1.2.840.10008.1.2.5", "RLE Lossless");
        public static readonly DicomTransferSyntax JPEGProcess1 = Add("1.2.840.10008.1.2.4.50", "JPEG Baseline (Process 1)");

        static DicomTransferSyntax()
        {
            Add("1.2.840.10008.1.2.2", "Explicit VR Big Endian", true);
            Add("1.2.840.10008.1.2.4.51", "JPEG Extended (Process 2 & 4)");
            Add("1.2.840.10008.1.2.4.52", "JPEG Extended (Process 3 & 5)", true);
            Add("1.2.840.10008.1.2.4.53", "JPEG Spectral Selection, Non-Hierarchical (Process 6 & 8)", true);
            Add("1.2.840.10008.1.2.4.54", "JPEG Spectral Selection, Non-Hierarchical (Process 7 & 9)", true);
            Add("1.2.840.10008.1.2.4.55", "JPEG Full Progression, Non-Hierarchical (Process 10 & 12)", true);
            Add("1.2.840.10008.1.2.4.56", "JPEG Full Progression, Non-Hierarchical (Process 11 & 13)", true);
            Add("1.2.840.10008.1.2.4.57", "JPEG Lossless, Non-Hierarchical (Process 14)");
            Add("1.2.840.10008.1.2.4.58", "JPEG Lossless, Non-Hierarchical (Process 15)", true);
            Add("1.2.840.10008.1.2.4.59", "JPEG Extended, Hierarchical (Process 16 & 18)", true);
            Add("1.2.840.10008.1.2.4.60", "JPEG Extended, Hierarchical (Process 17 & 19)", true);
            Add("1.2.840.10008.1.2.4.61", "JPEG Spectral Selection, Hierarchical (Process 20 & 22)", true);
            Add("1.2.840.10008.1.2.4.62", "JPEG Spectral Selection, Hierarchical (Process 21 & 23)", true);
            Add("1.2.840.10008.1.2.4.63", "JPEG Full Progression, Hierarchical (Process 24 & 26)", true);
            Add("1.2.840.10008.1.2.4.64", "JPEG Full Progression, Hierarchical (Process 25 & 27)", true);
            Add("1.2.840.10008.1.2.4.65", "JPEG Lossless, Hierarchical (Process 28)", true);
            Add("1.2.840.10008.1.2.4.66", "JPEG Lossless, Hierarchical (Process 29)", true);
            Add("1.2.840.10008.1.2.4.70", "JPEG Lossless, Non-Hierarchical, First-Order Prediction (Process 14 [Selection Value 1])");
            Add("1.2.840.10008.1.2.4.80", "JPEG-LS Lossless Image Compression");
            Add("1.2.840.10008.1.2.4.81", "JPEG-LS Lossy (Near-Lossless) Image Compression");
            Add("1.2.840.10008.1.2.4.90", "JPEG 2000 Image Compression (Lossless Only)");
            Add("1.2.840.10008.1.2.4.91", "JPEG 2000 Image Compression");
            Add("1.2.840.10008.1.2.4.92", "JPEG 2000 Part 2 Multi-component Image Compression (Lossless Only)");
            Add("1.2.840.10008.1.2.4.93", "JPEG 2000 Part 2 Multi-component Image Compression");
            Add("1.2.840.10008.1.2.4.94", "JPIP Referenced");
            Add("1.2.840.10008.1.2.4.95", "JPIP Referenced Deflate");
            Add("1.2.840.10008.1.2.4.100", "MPEG2 Main Profile / Main Level");
            Add("1.2.840.10008.1.2.4.101", "MPEG2 Main Profile / High Level");
            Add("1.2.840.10008.1.2.4.102", "MPEG-4 AVC/H.264 High Profile / Level 4.1");
            Add("1.2.840.10008.1.2.4.103", "MPEG-4 AVC/H.264 BD-compatible High Profile / Level 4.1");
        }

        public DicomUID UID { get; }
        public bool IsRetired { get; }

        private DicomTransferSyntax(DicomUID uid, bool isRetired)
        {
            UID = uid;
            IsRetired = isRetired;
        }

        private static DicomTransferSyntax Add(string uid, string name, bool isRetired = false)
        {
            var syntax = new DicomTransferSyntax(new DicomUID(uid, name), isRetired);
            known.Add(syntax);
            return syntax;
        }

        /// <summary>An unlisted UID gives a syntax named "Unknown".</summary>
        public static DicomTransferSyntax Parse(string uid)
        {
            return known.FirstOrDefault(s => s.UID.UID == uid.Trim())
                ?? new DicomTransferSyntax(new DicomUID(uid, "Unknown"), false);
        }
    }
}
