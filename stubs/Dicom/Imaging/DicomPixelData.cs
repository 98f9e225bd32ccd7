// Stand-in for fo-dicom's imaging types (fo-dicom is not served by any registry here): only what
// Img2DCMMF calls.
using System.Collections.Generic;
using Dicom.IO.Buffer;

namespace Dicom.Imaging
{
    public class PhotometricInterpretation
    {
        public static readonly PhotometricInterpretation Rgb = new PhotometricInterpretation("RGB");
        internal static readonly PhotometricInterpretation YbrFull422 = new PhotometricInterpretation("YBR_FULL_422");

        public string Value { get; }

        private PhotometricInterpretation(string value)
        {
            Value = value;
        }
    }

    /// <summary>The native (uncompressed) frames of a data set's pixel data.</summary>
    public class DicomPixelData
    {
        private readonly List<IByteBuffer> frames = new List<IByteBuffer>();

        private DicomPixelData()
        {
        }

        /// <summary>
        /// Gives the data set a new, empty pixel data element; frames are stored interleaved
        /// (R, G, B a pixel).
        /// </summary>
        public static DicomPixelData Create(DicomDataset dataset, bool newPixelData)
        {
            var pixelData = new DicomPixelData();
            dataset.AddOrUpdate(DicomTag.PlanarConfiguration, "0");
            dataset.Elements[DicomTag.PixelData] = new DicomElement(pixelData.frames, false);
            return pixelData;
        }

        public void AddFrame(IByteBuffer data) => frames.Add(data);
    }
}
