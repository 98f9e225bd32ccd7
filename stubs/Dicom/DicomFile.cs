// Stand-in for fo-dicom's DicomFile (fo-dicom is not served by any registry here), with only the
// members that Img2DCMMF calls. Save writes a DICOM Part 10 file for real: the preamble, "DICM",
// the file meta group in Explicit VR Little Endian, then the data set in tag order in the file's
// transfer syntax (deflated for Deflated Explicit VR Little Endian).
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Dicom.Imaging.Codec;
using Dicom.Log;

namespace Dicom
{
    /// <summary>Options of the writer; none are read here.</summary>
    public class DicomWriteOptions
    {
    }

    public class DicomFile
    {
        /// <summary>This writer's own implementation class UID, under the 2.25 (UUID) root.</summary>
        private const string ImplementationClassUid = "2.25.186730012409473927148625061345235902617";
        private static readonly string[] longLengthRepresentations = { "OB", "OW", "OF", "SQ", "UT", "UN" };

        public DicomDataset Dataset { get; }
        public DicomTransferSyntax TransferSyntax { get; private set; } = DicomTransferSyntax.ExplicitVRLittleEndian;

        public DicomFile(DicomDataset dataset)
        {
            Dataset = dataset;
        }

        public DicomFile Clone(DicomTransferSyntax syntax) => Clone(syntax, null, null);

        /// <summary>
        /// A copy in the given transfer syntax, its frames encoded for it; onFrameEncoded gets the
        /// count of frames encoded so far.
        /// </summary>
        public DicomFile Clone(DicomTransferSyntax syntax, DicomCodecParams parameters, Action<int> onFrameEncoded)
        {
            var dataset = Dataset.Clone();
            DicomTranscoder.Encode(dataset, syntax, onFrameEncoded);
            return new DicomFile(dataset) { TransferSyntax = syntax };
        }

        /// <summary>progress gets each element's tag with its bytes still to write and its size.</summary>
        public void Save(string fileName, DicomWriteOptions options, Action<DicomTag, long, long> progress)
        {
            LogManager.Info($"Saving {fileName} as {TransferSyntax.UID.Name}");
            var meta = new DicomDataset();
            meta.Elements[DicomTag.FileMetaInformationVersion] = new DicomElement("OB", new byte[] { 0, 1 });
            meta.AddOrUpdate(DicomTag.MediaStorageSOPClassUID, Dataset.GetString(DicomTag.SOPClassUID));
            meta.AddOrUpdate(DicomTag.MediaStorageSOPInstanceUID, Dataset.GetString(DicomTag.SOPInstanceUID));
            meta.AddOrUpdate(DicomTag.TransferSyntaxUID, TransferSyntax.UID.UID);
            meta.AddOrUpdate(DicomTag.ImplementationClassUID, ImplementationClassUid);
            var metaBytes = new MemoryStream();
            WriteDataset(new BinaryWriter(metaBytes), meta, true, null);
            meta = new DicomDataset();
            meta.AddOrUpdate(DicomTag.FileMetaInformationGroupLength, metaBytes.Length.ToString());

            using (var file = File.Create(fileName))
            {
                var writer = new BinaryWriter(file);
                writer.Write(new byte[128]);
                writer.Write(Encoding.ASCII.GetBytes("DICM"));
                WriteDataset(writer, meta, true, null);
                metaBytes.WriteTo(file);
                if (TransferSyntax == DicomTransferSyntax.DeflatedExplicitVRLittleEndian)
                {
                    using (var body = new BinaryWriter(new DeflateStream(file, CompressionLevel.Optimal, true)))
                        WriteDataset(body, Dataset, true, progress);
                }
                else
                    WriteDataset(writer, Dataset, TransferSyntax != DicomTransferSyntax.ImplicitVRLittleEndian, progress);
            }
        }

        private static void WriteDataset(BinaryWriter writer, DicomDataset dataset, bool explicitVR, Action<DicomTag, long, long> progress)
        {
            foreach (var pair in dataset.Elements)
            {
                var tag = pair.Key;
                var element = pair.Value;
                if (element.Frames == null)
                {
                    WriteHeader(writer, tag, element.VR, (uint)element.Value.Length, explicitVR);
                    writer.Write(element.Value);
                    progress?.Invoke(tag, 0, element.Value.Length);
                    continue;
                }

                long size = 0;
                foreach (var frame in element.Frames)
                    size += element.Encapsulated ? 8 + frame.Size : frame.Size;
                var padded = !element.Encapsulated && size % 2 == 1;
                // Encapsulated frames go as items of undefined length: an empty offset table item,
                // one item a fragment, then the sequence delimiter.
                WriteHeader(writer, tag, element.VR, element.Encapsulated ? 0xFFFFFFFF : (uint)(size + (padded ? 1 : 0)), explicitVR);
                if (element.Encapsulated)
                    WriteItem(writer, 0xE000, 0);
                var remaining = size;
                foreach (var frame in element.Frames)
                {
                    if (element.Encapsulated)
                        WriteItem(writer, 0xE000, (uint)frame.Size);
                    writer.Write(frame.Data);
                    remaining -= element.Encapsulated ? 8 + frame.Size : frame.Size;
                    progress?.Invoke(tag, remaining, size);
                }
                if (padded)
                    writer.Write((byte)0);
                if (element.Encapsulated)
                    WriteItem(writer, 0xE0DD, 0);
            }
        }

        private static void WriteHeader(BinaryWriter writer, DicomTag tag, string vr, uint length, bool explicitVR)
        {
            writer.Write(tag.Group);
            writer.Write(tag.Element);
            if (!explicitVR)
            {
                writer.Write(length);
                return;
            }
            writer.Write(Encoding.ASCII.GetBytes(vr));
            if (Array.IndexOf(longLengthRepresentations, vr) >= 0)
            {
                writer.Write((ushort)0);
                writer.Write(length);
            }
            else
                writer.Write((ushort)length);
        }

        private static void WriteItem(BinaryWriter writer, ushort element, uint length)
        {
            writer.Write((ushort)0xFFFE);
            writer.Write(element);
            writer.Write(length);
        }
    }
}
