// Stand-in for fo-dicom's DicomDataset (fo-dicom is not served by any registry here). Values are
// encoded when they are added, by the value representation of a small dictionary of the tags in
// use (UN for any other tag), so a value that does not fit its tag fails in AddOrUpdate.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Dicom.IO.Buffer;

namespace Dicom
{
    public class DicomDataset
    {
        private static readonly Dictionary<DicomTag, string> representations = new Dictionary<DicomTag, string>
        {
            { DicomTag.FileMetaInformationGroupLength, "UL" }, { DicomTag.FileMetaInformationVersion, "OB" },
            { DicomTag.MediaStorageSOPClassUID, "UI" }, { DicomTag.MediaStorageSOPInstanceUID, "UI" },
            { DicomTag.TransferSyntaxUID, "UI" }, { DicomTag.ImplementationClassUID, "UI" },
            { DicomTag.SpecificCharacterSet, "CS" }, { DicomTag.SOPClassUID, "UI" }, { DicomTag.SOPInstanceUID, "UI" },
            { new DicomTag(0x0008, 0x0020), "DA" }, { new DicomTag(0x0008, 0x0060), "CS" },
            { DicomTag.StartTrim, "IS" }, { DicomTag.StopTrim, "IS" }, { DicomTag.RecommendedDisplayFrameRate, "IS" },
            { new DicomTag(0x0010, 0x0010), "PN" }, { new DicomTag(0x0010, 0x0020), "LO" },
            { DicomTag.FrameTime, "DS" }, { new DicomTag(0x0020, 0x000D), "UI" }, { new DicomTag(0x0020, 0x000E), "UI" },
            { DicomTag.SamplesPerPixel, "US" }, { DicomTag.PhotometricInterpretation, "CS" },
            { DicomTag.PlanarConfiguration, "US" }, { DicomTag.NumberOfFrames, "IS" }, { DicomTag.FrameIncrementPointer, "AT" },
            { DicomTag.Rows, "US" }, { DicomTag.Columns, "US" }, { DicomTag.BitsAllocated, "US" },
            { DicomTag.BitsStored, "US" }, { DicomTag.HighBit, "US" }, { DicomTag.PixelRepresentation, "US" },
            { DicomTag.PixelData, "OB" },
        };

        internal readonly SortedDictionary<DicomTag, DicomElement> Elements = new SortedDictionary<DicomTag, DicomElement>();

        public void AddOrUpdate(DicomTag tag, string value) => Elements[tag] = Encode(tag, value);

        public void AddOrUpdate(DicomTag tag, int value) => AddOrUpdate(tag, value.ToString(CultureInfo.InvariantCulture));

        public void AddOrUpdate(DicomTag tag, double value) => AddOrUpdate(tag, value.ToString(CultureInfo.InvariantCulture));

        public void AddOrUpdate(DicomTag tag, DicomTag value)
        {
            var bytes = BitConverter.GetBytes(value.Group).Concat(BitConverter.GetBytes(value.Element)).ToArray();
            Elements[tag] = new DicomElement(VR(tag), bytes);
        }

        internal static string VR(DicomTag tag) => representations.TryGetValue(tag, out var vr) ? vr : "UN";

        internal string GetString(DicomTag tag) =>
            Elements.TryGetValue(tag, out var element) ? Encoding.ASCII.GetString(element.Value).TrimEnd('\0', ' ') : "";

        internal int GetInt(DicomTag tag)
        {
            var element = Elements[tag];
            return element.VR == "US" ? BitConverter.ToUInt16(element.Value, 0) : int.Parse(GetString(tag), CultureInfo.InvariantCulture);
        }

        internal DicomDataset Clone()
        {
            var copy = new DicomDataset();
            foreach (var element in Elements)
                copy.Elements.Add(element.Key, element.Value);
            return copy;
        }

        private static DicomElement Encode(DicomTag tag, string value)
        {
            var vr = VR(tag);
            var parts = value.Split('\\');
            switch (vr)
            {
                case "US":
                    return new DicomElement(vr, parts.SelectMany(p => BitConverter.GetBytes(ushort.Parse(p, CultureInfo.InvariantCulture))).ToArray());
                case "UL":
                    return new DicomElement(vr, parts.SelectMany(p => BitConverter.GetBytes(uint.Parse(p, CultureInfo.InvariantCulture))).ToArray());
                case "IS":
                    parts.ToList().ForEach(p => int.Parse(p, CultureInfo.InvariantCulture));
                    break;
                case "DS":
                    parts.ToList().ForEach(p => double.Parse(p, CultureInfo.InvariantCulture));
                    break;
            }
            // Text is padded to an even length: UIDs with a zero byte, the rest with a space.
            var bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(value);
            if (bytes.Length % 2 == 1)
                bytes = bytes.Concat(new[] { vr == "UI" ? (byte)0 : (byte)' ' }).ToArray();
            return new DicomElement(vr, bytes);
        }
    }

    /// <summary>
    /// One element's value representation and encoded value; pixel data holds its frames (or
    /// encoded fragments) instead.
    /// </summary>
    internal class DicomElement
    {
        public readonly string VR;
        public readonly byte[] Value;
        public readonly List<IByteBuffer> Frames;
        public readonly bool Encapsulated;

        public DicomElement(string vr, byte[] value)
        {
            VR = vr;
            Value = value;
        }

        public DicomElement(List<IByteBuffer> frames, bool encapsulated)
        {
            VR = "OB";
            Frames = frames;
            Encapsulated = encapsulated;
        }
    }
}
