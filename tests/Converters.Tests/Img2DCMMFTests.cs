/*
 * Runs the Img2DCMMF program on a folder of three small PNG frames plus a tags file, then checks
 * the DICOM file it writes with a minimal reader of its own. ReadDicom walks the Part 10 file
 * element by element into a dictionary keyed by group and element, collecting encapsulated
 * fragments on the side, and DecodeRle turns an RLE fragment back into interleaved RGB. Pixels are
 * compared as sorted base64 strings, so the order in which frames are written is not tested.
 * Bad-argument cases check the message and that no .dcm file appears.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Converters.Tests
{
    public class Img2DCMMFTests
    {
        /// <summary>
        /// Each frame is 5 x 4 = 20 pixels, so 60 bytes as RGB.
        /// </summary>
        const int Width = 5, Height = 4;
        static readonly Color[] FrameColours = { Color.FromArgb(255, 0, 0), Color.FromArgb(0, 200, 30), Color.FromArgb(10, 20, 250) };

        /// <summary>A folder of three same-size PNGs of different colours, and a tags file beside it.</summary>
        static string MakeInput(out string tags)
        {
            var folder = ProgramRunner.NewFolder();
            var frames = Directory.CreateDirectory(Path.Combine(folder, "frames")).FullName;
            for (int i = 0; i < FrameColours.Length; i++)
                using (var image = new Bitmap(Width, Height))
                {
                    using (var graphics = Graphics.FromImage(image))
                        graphics.Clear(FrameColours[i]);
                    // Three files of one size named frame0 to frame2, each a single colour.
                    image.Save(Path.Combine(frames, "frame" + i + ".png"), ImageFormat.Png);
                }
            tags = Path.Combine(folder, "tags.txt");
            // Lines take the form (gggg,eeee)=value; (0008,0018) is the SOP Instance UID, which
            // the first test expects again in the file meta information as (0002,0003).
            File.WriteAllText(tags, "(0008,0018)=1.2.826.0.1.3680043.2.1125.1\n(0010,0010)=Doe^John");
            return frames;
        }

        /// <summary>
        /// Each colour repeated for all 20 pixels as R, G, B bytes, e.g. the first frame is 255, 0,
        /// 0 twenty times, 60 bytes in all, then base64.
        /// </summary>
        static string[] ExpectedFrames() =>
            FrameColours.Select(c => Convert.ToBase64String(Enumerable.Repeat(new[] { c.R, c.G, c.B }, Width * Height).SelectMany(b => b).ToArray())).ToArray();

        /// <summary>
        /// Reads an Explicit VR Little Endian Part 10 file: each element's value by tag
        /// (gggg << 16 | eeee), and the fragments of encapsulated pixel data.
        /// </summary>
        static Dictionary<uint, byte[]> ReadDicom(string path, List<byte[]> fragments)
        {
            var elements = new Dictionary<uint, byte[]>();
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                // A Part 10 file opens with a 128-byte preamble, required here to be all zero,
                // followed by the DICM prefix.
                Assert.All(reader.ReadBytes(128), b => Assert.Equal(0, b));
                Assert.Equal("DICM", Encoding.ASCII.GetString(reader.ReadBytes(4)));
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    // Group then element, each read little-endian: (7FE0,0010) becomes 0x7FE00010.
                    uint tag = (uint)reader.ReadUInt16() << 16 | reader.ReadUInt16();
                    var vr = Encoding.ASCII.GetString(reader.ReadBytes(2));
                    uint length;
                    // These VRs carry two reserved bytes and a 4-byte length; every other VR has a
                    // 2-byte length.
                    if (new[] { "OB", "OW", "SQ", "UN", "UT" }.Contains(vr)) { reader.ReadUInt16(); length = reader.ReadUInt32(); }
                    else length = reader.ReadUInt16();
                    // A defined length is the value itself; 0xFFFFFFFF marks undefined length,
                    // which is read below as encapsulated pixel data.
                    if (length != 0xFFFFFFFF) { elements[tag] = reader.ReadBytes((int)length); continue; }
                    // items until the sequence delimiter; the first is the offset table
                    for (bool table = true; ; table = false)
                    {
                        // Each item header is (FFFE,E000) with a 4-byte length; the sequence
                        // delimiter (FFFE,E0DD) has length 0, so reading its value before the
                        // check consumes nothing.
                        uint item = (uint)reader.ReadUInt16() << 16 | reader.ReadUInt16();
                        var data = reader.ReadBytes((int)reader.ReadUInt32());
                        if (item == 0xFFFEE0DD) break;
                        if (!table) fragments.Add(data);
                    }
                    // The element is stored empty; its content lives in the fragments list.
                    elements[tag] = new byte[0];
                }
            }
            return elements;
        }

        /// <summary>
        /// DICOM pads values to an even length, UIDs with NUL and text with spaces, so "3" can
        /// arrive as "3 "; trimming both restores the plain value.
        /// </summary>
        static string Text(byte[] value) => Encoding.ASCII.GetString(value).TrimEnd('\0', ' ');

        /// <summary>DICOM RLE: a segment a colour, each PackBits-encoded.</summary>
        static byte[] DecodeRle(byte[] fragment)
        {
            // The 64-byte RLE header starts with the segment count, then each segment's byte
            // offset from the start of the fragment; 8-bit RGB has 3 segments, one per colour
            // plane.
            int segments = BitConverter.ToInt32(fragment, 0), pixels = Width * Height;
            // frame[pixel * segments + s] puts plane s back as byte s of each pixel, rebuilding R,
            // G, B order.
            var frame = new byte[pixels * segments];
            for (int s = 0; s < segments; s++)
            {
                int at = BitConverter.ToInt32(fragment, 4 + s * 4);
                for (int pixel = 0; pixel < pixels;)
                {
                    var header = (sbyte)fragment[at++];
                    // PackBits: a header n from 0 to 127 copies the next n + 1 bytes, one from -1
                    // to -127 repeats the next byte 1 - n times (e.g. -19 gives 20 copies, a whole
                    // 5 x 4 plane), and -128 is skipped.
                    if (header >= 0)
                        for (int n = 0; n <= header; n++) frame[(pixel++) * segments + s] = fragment[at++];
                    else if (header != -128)
                    {
                        for (int n = 0; n < 1 - header; n++) frame[(pixel++) * segments + s] = fragment[at];
                        at++;
                    }
                }
            }
            return frame;
        }

        [Fact]
        public void FramesBecomeOneUncompressedMultiFrameFile()
        {
            var frames = MakeInput(out var tags);
            // The output goes beside the frames folder, next to the tags file.
            var output = Path.Combine(frames, "..", "out.dcm");

            ProgramRunner.Run("Img2DCMMF", null, "-Input=" + frames, "-Output=" + output, "-Tags=" + tags);

            var elements = ReadDicom(output, new List<byte[]>());
            // With no -TransferSyntaxUid the file must use Explicit VR Little Endian, UID
            // 1.2.840.10008.1.2.1.
            Assert.Equal("1.2.840.10008.1.2.1", Text(elements[0x00020010]));
            Assert.Equal("1.2.826.0.1.3680043.2.1125.1", Text(elements[0x00020003]));
            Assert.Equal("Doe^John", Text(elements[0x00100010]));
            Assert.Equal("3", Text(elements[0x00280008]));
            // Rows (0028,0010) and Columns (0028,0011) are 2-byte unsigned values read
            // little-endian, while Number of Frames (0028,0008) is text.
            Assert.Equal(Height, BitConverter.ToUInt16(elements[0x00280010], 0));
            Assert.Equal(Width, BitConverter.ToUInt16(elements[0x00280011], 0));
            var pixels = elements[0x7FE00010];
            int frameSize = Width * Height * 3;
            // Uncompressed pixel data is the frames back to back: 3 x 60 = 180 bytes, split into
            // 60-byte slices for the comparison.
            Assert.Equal(3 * frameSize, pixels.Length);
            var written = Enumerable.Range(0, 3).Select(i => Convert.ToBase64String(pixels, i * frameSize, frameSize));
            Assert.Equal(ExpectedFrames().OrderBy(f => f), written.OrderBy(f => f));
        }

        [Fact]
        public void RleTransferSyntaxEncodesFramesThatDecodeToTheSamePixels()
        {
            var frames = MakeInput(out var tags);
            var output = Path.Combine(frames, "..", "rle.dcm");

            // 1.2.840.10008.1.2.5 is RLE Lossless in the stub's list; the check below needs
            // exactly three fragments, each decoding to one frame.
            ProgramRunner.Run("Img2DCMMF", null, "-Input=" + frames, "-Output=" + output, "-Tags=" + tags, "-TransferSyntaxUid=1.2.840.10008.1.2.5");

            var fragments = new List<byte[]>();
            var elements = ReadDicom(output, fragments);
            Assert.Equal("1.2.840.10008.1.2.5", Text(elements[0x00020010]));
            Assert.Equal(ExpectedFrames().OrderBy(f => f), fragments.Select(f => Convert.ToBase64String(DecodeRle(f))).OrderBy(f => f));
        }

        [Theory]
        [InlineData("-TransferSyntaxUid=1.2.840.10008.1.2.4.52", "retired Transfer Syntax")]
        [InlineData("-TransferSyntaxUid=1.2.3.4", "Transfer Syntax Uid is not valid")]
        [InlineData(null, "-Output (or both) arguemnt is missing")]
        public void BadArgumentsGiveTheirErrorAndWriteNoFile(string syntax, string error)
        {
            var frames = MakeInput(out var tags);
            var folder = Path.GetDirectoryName(frames);
            var args = new List<string> { "-Input=" + frames, "-Tags=" + tags };
            // The syntax and -Output are added together, so the null case drops both and only the
            // missing-output message is expected.
            if (syntax != null) args.AddRange(new[] { syntax, "-Output=" + Path.Combine(folder, "out.dcm") });

            var text = ProgramRunner.Run("Img2DCMMF", null, args.ToArray());

            Assert.Contains(error, text);
            // Only the top folder is searched, which is where -Output would have put the file.
            Assert.Empty(Directory.GetFiles(folder, "*.dcm"));
        }
    }
}
