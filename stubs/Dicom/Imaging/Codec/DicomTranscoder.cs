// Stand-in for fo-dicom's codecs (fo-dicom is not served by any registry here). It encodes the
// native 8-bit frames for real to RLE Lossless and to JPEG Baseline (through System.Drawing's
// encoder); the uncompressed syntaxes keep the frames as they are, and any other syntax has no
// codec here.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Dicom.IO.Buffer;
using Dicom.Log;

namespace Dicom.Imaging.Codec
{
    /// <summary>Codec settings; the stand-in's codecs take none.</summary>
    public class DicomCodecParams
    {
    }

    internal static class DicomTranscoder
    {
        public static void Encode(DicomDataset dataset, DicomTransferSyntax syntax, Action<int> onFrameEncoded)
        {
            if (syntax == DicomTransferSyntax.ExplicitVRLittleEndian
                || syntax == DicomTransferSyntax.ImplicitVRLittleEndian
                || syntax == DicomTransferSyntax.DeflatedExplicitVRLittleEndian)
                return;

            Func<byte[], int, int, int, byte[]> encodeFrame;
            if (syntax == DicomTransferSyntax.RLELossless)
                encodeFrame = EncodeRle;
            else if (syntax == DicomTransferSyntax.JPEGProcess1)
                encodeFrame = EncodeJpeg;
            else
                throw new NotSupportedException($"No codec is available here for the transfer syntax {syntax.UID.Name} ({syntax.UID.UID})");

            LogManager.Info($"Encoding pixel data as {syntax.UID.Name}");
            int rows = dataset.GetInt(DicomTag.Rows), columns = dataset.GetInt(DicomTag.Columns);
            int samples = dataset.GetInt(DicomTag.SamplesPerPixel);
            var fragments = new List<IByteBuffer>();
            foreach (var frame in dataset.Elements[DicomTag.PixelData].Frames)
            {
                fragments.Add(new MemoryByteBuffer(encodeFrame(frame.Data, rows, columns, samples)));
                onFrameEncoded?.Invoke(fragments.Count);
            }
            dataset.Elements[DicomTag.PixelData] = new DicomElement(fragments, true);
            if (syntax == DicomTransferSyntax.JPEGProcess1)
                dataset.AddOrUpdate(DicomTag.PhotometricInterpretation, PhotometricInterpretation.YbrFull422.Value);
        }

        /// <summary>
        /// DICOM RLE: a 64-byte header (segment count, then each segment's offset), one segment a
        /// sample, each row of a segment PackBits-encoded on its own, segments of even length.
        /// </summary>
        private static byte[] EncodeRle(byte[] frame, int rows, int columns, int samples)
        {
            var output = new MemoryStream();
            output.Write(new byte[64], 0, 64);
            var offsets = new List<int>();
            var row = new byte[columns];
            for (int sample = 0; sample < samples; sample++)
            {
                offsets.Add((int)output.Length);
                for (int y = 0; y < rows; y++)
                {
                    for (int x = 0; x < columns; x++)
                        row[x] = frame[(y * columns + x) * samples + sample];
                    PackBits(row, output);
                }
                if (output.Length % 2 == 1)
                    output.WriteByte(0);
            }
            var bytes = output.ToArray();
            BitConverter.GetBytes(samples).CopyTo(bytes, 0);
            for (int i = 0; i < offsets.Count; i++)
                BitConverter.GetBytes(offsets[i]).CopyTo(bytes, 4 + i * 4);
            return bytes;
        }

        /// <summary>
        /// Runs of 2 to 128 equal bytes as (257 - count, byte); other bytes as literals of up to
        /// 128, after their count less one.
        /// </summary>
        private static void PackBits(byte[] row, Stream output)
        {
            int i = 0;
            while (i < row.Length)
            {
                int run = 1;
                while (i + run < row.Length && run < 128 && row[i + run] == row[i])
                    run++;
                if (run > 1)
                {
                    output.WriteByte((byte)(257 - run));
                    output.WriteByte(row[i]);
                    i += run;
                    continue;
                }
                int literal = 1;
                while (i + literal < row.Length && literal < 128
                       && !(i + literal + 1 < row.Length && row[i + literal] == row[i + literal + 1]))
                    literal++;
                output.WriteByte((byte)(literal - 1));
                output.Write(row, i, literal);
                i += literal;
            }
        }

        /// <summary>A JPEG Baseline stream of the RGB frame, padded to an even length.</summary>
        private static byte[] EncodeJpeg(byte[] frame, int rows, int columns, int samples)
        {
            using (var bitmap = new Bitmap(columns, rows, PixelFormat.Format24bppRgb))
            {
                var data = bitmap.LockBits(new Rectangle(0, 0, columns, rows), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                var row = new byte[columns * 3];
                for (int y = 0; y < rows; y++)
                {
                    // Format24bppRgb keeps blue first
                    for (int x = 0; x < columns; x++)
                    {
                        row[x * 3] = frame[(y * columns + x) * samples + 2];
                        row[x * 3 + 1] = frame[(y * columns + x) * samples + 1];
                        row[x * 3 + 2] = frame[(y * columns + x) * samples];
                    }
                    Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
                }
                bitmap.UnlockBits(data);
                var output = new MemoryStream();
                bitmap.Save(output, ImageFormat.Jpeg);
                if (output.Length % 2 == 1)
                    output.WriteByte(0);
                return output.ToArray();
            }
        }
    }
}
