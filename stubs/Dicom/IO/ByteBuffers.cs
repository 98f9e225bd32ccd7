// Stand-in for fo-dicom's byte buffers (fo-dicom is not served by any registry here).
using System.IO;

namespace Dicom.IO.Buffer
{
    public interface IByteBuffer
    {
        byte[] Data { get; }
        long Size { get; }
    }

    /// <summary>Keeps a copy of the bytes in memory: the caller may reuse its array.</summary>
    public class MemoryByteBuffer : IByteBuffer
    {
        public byte[] Data { get; }
        public long Size => Data.Length;

        public MemoryByteBuffer(byte[] data)
        {
            Data = (byte[])data.Clone();
        }
    }

    /// <summary>Keeps the bytes in a temporary file, deleted with the buffer.</summary>
    public class TempFileBuffer : IByteBuffer
    {
        private readonly string path = Path.GetTempFileName();

        public byte[] Data => File.ReadAllBytes(path);
        public long Size { get; }

        public TempFileBuffer(byte[] data)
        {
            File.WriteAllBytes(path, data);
            Size = data.Length;
        }

        ~TempFileBuffer()
        {
            File.Delete(path);
        }
    }
}
