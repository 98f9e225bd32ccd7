// Stand-in for fo-dicom's DicomTag (fo-dicom is not served by any registry here): the tags that
// Img2DCMMF names, plus those the file meta group needs.
using System;
using System.Globalization;

namespace Dicom
{
    public sealed class DicomTag : IComparable<DicomTag>, IEquatable<DicomTag>
    {
        public static readonly DicomTag SpecificCharacterSet = new DicomTag(0x0008, 0x0005);
        public static readonly DicomTag SOPClassUID = new DicomTag(0x0008, 0x0016);
        public static readonly DicomTag SOPInstanceUID = new DicomTag(0x0008, 0x0018);
        public static readonly DicomTag StartTrim = new DicomTag(0x0008, 0x2142);
        public static readonly DicomTag StopTrim = new DicomTag(0x0008, 0x2143);
        public static readonly DicomTag RecommendedDisplayFrameRate = new DicomTag(0x0008, 0x2144);
        public static readonly DicomTag FrameTime = new DicomTag(0x0018, 0x1063);
        public static readonly DicomTag SamplesPerPixel = new DicomTag(0x0028, 0x0002);
        public static readonly DicomTag PhotometricInterpretation = new DicomTag(0x0028, 0x0004);
        public static readonly DicomTag NumberOfFrames = new DicomTag(0x0028, 0x0008);
        public static readonly DicomTag FrameIncrementPointer = new DicomTag(0x0028, 0x0009);
        public static readonly DicomTag Rows = new DicomTag(0x0028, 0x0010);
        public static readonly DicomTag Columns = new DicomTag(0x0028, 0x0011);
        public static readonly DicomTag BitsAllocated = new DicomTag(0x0028, 0x0100);
        public static readonly DicomTag BitsStored = new DicomTag(0x0028, 0x0101);
        public static readonly DicomTag HighBit = new DicomTag(0x0028, 0x0102);
        public static readonly DicomTag PixelRepresentation = new DicomTag(0x0028, 0x0103);
        public static readonly DicomTag PixelData = new DicomTag(0x7FE0, 0x0010);

        internal static readonly DicomTag FileMetaInformationGroupLength = new DicomTag(0x0002, 0x0000);
        internal static readonly DicomTag FileMetaInformationVersion = new DicomTag(0x0002, 0x0001);
        internal static readonly DicomTag MediaStorageSOPClassUID = new DicomTag(0x0002, 0x0002);
        internal static readonly DicomTag MediaStorageSOPInstanceUID = new DicomTag(0x0002, 0x0003);
        internal static readonly DicomTag TransferSyntaxUID = new DicomTag(0x0002, 0x0010);
        internal static readonly DicomTag ImplementationClassUID = new DicomTag(0x0002, 0x0012);
        internal static readonly DicomTag PlanarConfiguration = new DicomTag(0x0028, 0x0006);

        public ushort Group { get; }
        public ushort Element { get; }

        public DicomTag(ushort group, ushort element)
        {
            Group = group;
            Element = element;
        }

        /// <summary>Reads "(gggg,eeee)", "gggg,eeee" or "ggggeeee", in hexadecimal.</summary>
        public static DicomTag Parse(string text)
        {
            var digits = text.Trim().TrimStart('(').TrimEnd(')').Replace(",", "");
            if (digits.Length != 8
                || !ushort.TryParse(digits.Substring(0, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var group)
                || !ushort.TryParse(digits.Substring(4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var element))
                throw new FormatException($"\"{text}\" is not a DICOM tag");
            return new DicomTag(group, element);
        }

        public int CompareTo(DicomTag other) => ((uint)Group << 16 | Element).CompareTo((uint)other.Group << 16 | other.Element);

        public bool Equals(DicomTag other) => !(other is null) && Group == other.Group && Element == other.Element;

        public override bool Equals(object obj) => Equals(obj as DicomTag);

        public override int GetHashCode() => Group << 16 | Element;

        public static bool operator ==(DicomTag a, DicomTag b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(DicomTag a, DicomTag b) => !(a == b);

        public override string ToString() => $"({Group:X4},{Element:X4})";
    }
}
