/*
 * Builds one multi-frame RGB DICOM file from the images in an input folder. Run reads the
 * arguments into fields, then Start checks the inputs and sizes one frame from the first image. It
 * fills the dataset tags and, using available memory and the safety margin, chooses RAM or
 * temporary-file buffers for the frames. Each image is locked, copied row by row into a shared RGB
 * buffer and added as a frame. SaveFile then writes the file, either uncompressed as Explicit VR
 * Little Endian or re-encoded to the requested transfer syntax, reporting progress on a single
 * console line.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Dicom;
using Dicom.Imaging;
using Dicom.Imaging.Codec;
using Dicom.IO.Buffer;
using Dicom.Log;
using ImageToMultiFrameDicomConverter.Core.Services;
using ImageToMultiFrameDicomConverter.Models;
using Microsoft.VisualBasic.Devices;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Buffer = System.Buffer;

namespace ImageToMultiFrameDicomConverter
{
    internal class CommandLineApplication
    {
        private readonly string _logFilePath = "log.txt";
        /// <summary>
        /// Fraction of usable RAM the frames may fill before buffering moves to disk; used when the
        /// SafetyMargin argument gives no value.
        /// </summary>
        public const double DefaultSafetyMargin = 0.7;
        private readonly ArgumentsContainer<ConverterArgument> _argsContainer;
        private string _inputFolderPath;
        private string _outputFilePath;
        private string _transferSyntaxUid;
        private string _tagsFilePath;
        private LogOutput _logOutput;
        /// <summary>
        /// A null value makes GetBufferingSpace fall back to DefaultSafetyMargin.
        /// </summary>
        private double? _safetyMargin;
        /// <summary>
        /// Set in Start before encoding; OnNewFrameEncoded divides by it to report compression
        /// progress.
        /// </summary>
        private int _framesCount;

        public CommandLineApplication(ArgumentsContainer<ConverterArgument> argsContainer)
        {
            _argsContainer = argsContainer;
        }

        public void Run()
        {
            Console.CursorVisible = false;
            // InitializeParameters must run first, because Start reads every path and option from
            // the fields it sets.
            InitializeParameters();
            Start();
        }

        private void Start()
        {
            // A missing input folder throws, while an empty folder or a missing tags file only
            // prints an error and returns.
            if (!Directory.Exists(_inputFolderPath))
            {
                WriteErrorLine("Error: Input folder does not exist");
                throw new InvalidProgramException();
            }

            var files = Directory.GetFiles(_inputFolderPath);

            if (files.Length == 0)
            {
                WriteErrorLine("Error: Input folder is empty");
                return;
            }

            // The tags file is required because ConfigureDataset always reads it.
            if (!File.Exists(_tagsFilePath))
            {
                WriteErrorLine("Error: No tags file path is provided");
                return;
            }

            // Logging is set up only after the inputs pass these checks, so a run that stops here
            // creates no log file.
            InitializeLogging();
            _framesCount = files.Length;

            long singleFrameSizeInBytes;

            var dataset = new DicomDataset();

            // The first file, in the order Directory.GetFiles returns, fixes Rows, Columns and the
            // frame size. Every other image is expected to share its dimensions, because one
            // buffer is reused and these tags are never updated.
            using (var sampleFrameBitmap = new Bitmap(files.First()))
            {
                ConfigureDataset(dataset, sampleFrameBitmap, files.Length);
                // For a 640x480 image this gives 640 * 480 * 3 = 921,600 bytes per frame.
                singleFrameSizeInBytes = sampleFrameBitmap.Width * sampleFrameBitmap.Height * 3; // it is * 3 for each channel
            }

            // One buffer is refilled for every frame rather than allocating one per image.
            var bufferForPixelData = new byte[singleFrameSizeInBytes];

            var bufferingSpace = GetBufferingSpace(singleFrameSizeInBytes, files.Length);

            // Created after ConfigureDataset so the pixel data is built from the dimensions and
            // sample layout already in the dataset; the true argument requests new, empty pixel
            // data.
            var pixelData = DicomPixelData.Create(dataset, true);

            Console.WriteLine();

            // Frames are appended in file order, so frame N of the output comes from the N-th path
            // GetFiles returned.
            for (var frameIndex = 0; frameIndex < files.Length; frameIndex++)
            {
                using (var bitmap = new Bitmap(files[frameIndex]))
                {
                    DumpRgbArrayUsingInterops(bitmap, bufferForPixelData);

                    // Disk mode wraps each frame in a temporary-file buffer to keep large series
                    // out of process memory; RAM mode holds it in a memory buffer.
                    if (bufferingSpace == BufferingSpace.Disk)
                        pixelData.AddFrame(new TempFileBuffer(bufferForPixelData));
                    else
                        pixelData.AddFrame(new MemoryByteBuffer(bufferForPixelData));

                    // Resetting the cursor column overwrites the same line. The plural 's' appears
                    // from the second file on, giving 'Processed 1 file' and then 'Processed 2
                    // files'.
                    Console.CursorLeft = 0;
                    Console.Write($"Processed {frameIndex + 1} file{(frameIndex > 0 ? "s" : "")} out of {files.Length} files");
                }
            }

            Console.WriteLine();
            Console.WriteLine();
            SaveFile(dataset);

            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine("Done");
        }

        private void InitializeLogging()
        {
            // For None, no implementation is installed and LogManager is left as it is.
            switch (_logOutput)
            {
                case LogOutput.None:
                    break;
                case LogOutput.Console:
                    LogManager.SetImplementation(ConsoleLogManager.Instance);
                    break;
                case LogOutput.File:
                    // Creates or overwrites log.txt relative to the current working directory.
                    var fileStream = File.CreateText(_logFilePath);
                    // The writer stays open for the whole run: each line is flushed so none is lost at exit.
                    fileStream.AutoFlush = true;
                    LogManager.SetImplementation(new TextWriterLogManager(fileStream));
                    break;
            }
        }

        private BufferingSpace GetBufferingSpace(long singleFrameSizeInBytes, int framesCount)
        {
            // The margin must lie in (0, 1]. Any other value, such as the -SafetyMargin=0
            // suggested by Program, forces disk buffering.
            var safetyMargin = _safetyMargin ?? DefaultSafetyMargin;
            var safetyMarginIsValid = safetyMargin > 0.0 && safetyMargin <= 1.0;

            if (!safetyMarginIsValid)
                return BufferingSpace.Disk;

            // Total pixel data size; for example, 1,000 frames of 921,600 bytes need 921,600,000
            // bytes.
            var requiredSpaceInBytes = singleFrameSizeInBytes * framesCount;

            ulong maxUsableRamSpace;

            if (Environment.Is64BitProcess)
            {
                maxUsableRamSpace = GetAvailableRamInBytes();
            }
            else
            {
                var availableRamSpace = GetAvailableRamInBytes();
                maxUsableRamSpace = Math.Min(availableRamSpace, 1073741824); // on 32-bit only 1 gb is available to us.
            }

            // With the default 0.7 in a 32-bit process, the limit is 0.7 * 1,073,741,824 ≈
            // 751,619,277 bytes, so the 921,600,000-byte example goes to disk; a 64-bit process
            // with more free RAM would keep it in memory.
            if (requiredSpaceInBytes <= maxUsableRamSpace * safetyMargin)
                return BufferingSpace.RAM;

            return BufferingSpace.Disk;
        }

        private void SaveFile(DicomDataset dataset)
        {
            var dicomFile = new DicomFile(dataset);

            // When no transfer syntax is given, the file is written uncompressed as Explicit VR
            // Little Endian.
            if (_transferSyntaxUid == null)
            {
                dicomFile = dicomFile.Clone(DicomTransferSyntax.ExplicitVRLittleEndian);
                dicomFile.Save(_outputFilePath, null, FileSaveProgressHandler);
            }
            else
            {
                var transferSyntax = DicomTransferSyntax.Parse(_transferSyntaxUid);

                // A syntax whose UID name is 'Unknown', compared case-insensitively, is treated as
                // an unrecognized UID and rejected before any encoding.
                if (transferSyntax.UID.Name.ToLower() == "unknown")
                {
                    WriteErrorLine("ERROR: The specified Transfer Syntax Uid is not valid");
                    WriteErrorLine("Please check your input and try again");

                    throw new ArgumentException("ERROR: The specified Transfer Syntax Uid is not valid");
                }

                // Retired transfer syntaxes are refused before the codec is loaded.
                if (transferSyntax.IsRetired)
                {
                    WriteErrorLine("");
                    WriteErrorLine("ERROR: You are attempting to compress the DICOM file using a retired Transfer Syntax which is not supported");

                    throw new ArgumentException("ERROR: You are attempting to compress the DICOM file using a retired Transfer Syntax which is not supported");
                }

                WriteProgressLine("Loading Codec for Transfer Syntax " + transferSyntax.UID.Name);
                var encodedDicomFile = CompressDicomFile(dicomFile, transferSyntax);
                encodedDicomFile.Save(_outputFilePath, null, FileSaveProgressHandler);
            }
        }

        private void FileSaveProgressHandler(DicomTag tag, long remainingSize, long fullSize)
        {
            // Only progress on the pixel data element is reported; for example, fullSize 1,000 and
            // remainingSize 250 give 750 saved bytes, shown as 75%.
            if (tag == DicomTag.PixelData)
            {
                var savedBytes = fullSize - remainingSize;

                var savedFraction = Convert.ToDouble(savedBytes) / fullSize;

                var output = $"Saving file ({Math.Round(savedFraction * 100)}%)";
                Console.Write(output);
                // The cursor returns to column 0 after writing, so the next report overwrites this
                // one.
                Console.CursorLeft = 0;
            }
        }

        private DicomFile CompressDicomFile(DicomFile file, DicomTransferSyntax transferSyntax)
        {
            try
            {
                Console.WriteLine();
                // Clones the file into the target syntax, calling OnNewFrameEncoded as frames are
                // encoded; a codec failure is rethrown with the original exception as inner
                // exception.
                return file.Clone(transferSyntax, null, OnNewFrameEncoded);
            }
            catch (Exception ex)
            {
                throw new Exception("Could not compress DICOM file using the specified transfer syntax. See the inner exception for more details.", ex);
            }
        }

        private void OnNewFrameEncoded(int currentFramesCount)
        {
            // For example, 30 encoded frames out of 120 give 0.25, shown as 25%.
            var percentage = Convert.ToDouble(currentFramesCount) / _framesCount;
            Console.CursorLeft = 0;
            Console.Write($"Compressing DICOM object ({Math.Round(percentage * 100)}%)");
        }

        private void ConfigureDataset(DicomDataset dataset, Bitmap sampleFrameBitmap, int numberOfFrames)
        {
            // Declares 8-bit unsigned RGB with three samples per pixel, which matches the buffers
            // filled by DumpRgbArrayUsingInterops.
            dataset.AddOrUpdate(DicomTag.SamplesPerPixel, "3");
            dataset.AddOrUpdate(DicomTag.PhotometricInterpretation, PhotometricInterpretation.Rgb.Value);
            dataset.AddOrUpdate(DicomTag.Rows, sampleFrameBitmap.Height.ToString());
            dataset.AddOrUpdate(DicomTag.Columns, sampleFrameBitmap.Width.ToString());
            dataset.AddOrUpdate(DicomTag.BitsAllocated, "8");
            dataset.AddOrUpdate(DicomTag.BitsStored, "8");
            dataset.AddOrUpdate(DicomTag.HighBit, "7");
            dataset.AddOrUpdate(DicomTag.PixelRepresentation, "0");
            dataset.AddOrUpdate(DicomTag.SOPClassUID, "1.2.840.10008.5.1.4.1.1.7.4");

            // The trim range spans all frames, from 1 to numberOfFrames.
            dataset.AddOrUpdate(DicomTag.StartTrim, 1);
            dataset.AddOrUpdate(DicomTag.StopTrim, numberOfFrames);
            dataset.AddOrUpdate(DicomTag.RecommendedDisplayFrameRate, 15);

            // A 66.667 ms frame time equals 1000 / 15, consistent with the 15 fps display rate;
            // FrameIncrementPointer names FrameTime as the attribute that steps between frames.
            dataset.AddOrUpdate(DicomTag.FrameTime, 66.667);
            dataset.AddOrUpdate(DicomTag.NumberOfFrames, numberOfFrames.ToString());
            dataset.AddOrUpdate(DicomTag.FrameIncrementPointer, DicomTag.FrameTime);

            dataset.AddOrUpdate(DicomTag.SpecificCharacterSet, "ISO_IR 100");

            // Tags from the file are applied last, so they override any default above with the
            // same tag; a value the dataset rejects stops the run with an ArgumentException naming
            // the tag.
            var tags = GetTagsFromFile();

            foreach (var tag in tags)
            {
                try
                {
                    dataset.AddOrUpdate(tag.Key, tag.Value);
                }
                catch (Exception ex)
                {
                    var output = $"ERROR: Could not add tag {tag.Key} with value {tag.Value}";
                    WriteErrorLine(output);
                    throw new ArgumentException(output, ex);
                }
            }
        }

        private Dictionary<DicomTag, string> GetTagsFromFile()
        {
            var lines = File.ReadAllLines(_tagsFilePath);
            var tags = new Dictionary<DicomTag, string>();

            foreach (var line in lines)
            {
                // Each line is read as tag=value. The value is the text between the first and
                // second '=', a line with no '=' throws when its value is read, and a repeated tag
                // keeps its last value.
                var seperatedByEqual = line.Split('=');
                var tag = DicomTag.Parse(seperatedByEqual[0]);
                var value = seperatedByEqual[1];

                if (tags.ContainsKey(tag))
                    tags[tag] = value;
                else
                    tags.Add(tag, value);
            }

            return tags;
        }

        private void DumpRgbArrayUsingInterops(Bitmap bitmap, byte[] rgbArray)
        {
            BitmapData bitmapData = null;

            try
            {
                var rectangle = new Rectangle(0, 0, bitmap.Width, bitmap.Height);

                // get a pointer to the bitmap's underlying memory buffer
                bitmapData = bitmap.LockBits(rectangle, ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

                // Bytes per row without padding. Locked rows lie Stride bytes apart, and GDI+ pads
                // each row to a multiple of 4 bytes, so a width of 101 gives 303 bytes against a
                // stride of 304.
                var rowLength = bitmap.Width * 3;
                var pointerToBitmapData = bitmapData.Scan0;
                for (var row = 0; row < bitmap.Height; row++)
                    Marshal.Copy(IntPtr.Add(pointerToBitmapData, row * bitmapData.Stride), rgbArray, row * rowLength, rowLength);

                // Format24bppRgb memory stores each pixel as blue, green, red, so the swap turns
                // the buffer into the red, green, blue order declared in the dataset.
                SwapRedAndBlueBytes(rgbArray);
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as InvalidProgramException, keeping the original as the
                // inner exception.
                throw new InvalidProgramException(ex.Message, ex);
            }
            finally
            {
                // Bits are unlocked only if LockBits succeeded.
                if (bitmapData != null)
                    bitmap.UnlockBits(bitmapData);
            }
        }

        
        private void SwapRedAndBlueBytes(byte[] arr)
        {
            // Steps one pixel at a time over the whole buffer, which assumes its length is a
            // multiple of 3, so the bytes B,G,R become R,G,B.
            for (int i = 0; i < arr.Length; i += 3)
            {
                byte temp = arr[i];
                arr[i] = arr[i + 2];
                arr[i + 2] = temp;

                // Green stays in the same place
            }
        }
        
        private void InitializeParameters()
        {
            // Input and Output are mandatory; if either is missing, the run aborts before any
            // work.
            if (!_argsContainer.ContainsAllArgs(ConverterArgument.Input, ConverterArgument.Output))
            {
                Console.ForegroundColor = ConsoleColor.Red;
                var output = "ERROR: -Input or -Output (or both) arguemnt is missing";
                Console.WriteLine(output);
                Console.ResetColor();
                Console.WriteLine();
                throw new InvalidProgramException(output);
            }

            _inputFolderPath = _argsContainer.GetValue(ConverterArgument.Input);
            _outputFilePath = _argsContainer.GetValue(ConverterArgument.Output);
            _transferSyntaxUid = _argsContainer.GetValue(ConverterArgument.TransferSyntaxUid);

            // A blank value counts as absent, so SaveFile writes uncompressed output.
            if (string.IsNullOrWhiteSpace(_transferSyntaxUid))
            {
                _transferSyntaxUid = null;
            }

            _tagsFilePath = _argsContainer.GetValue(ConverterArgument.Tags);
            _safetyMargin = _argsContainer.GetDoubleValue(ConverterArgument.SafetyMargin);
            // The Log value is parsed case-insensitively, so 'file' and 'File' both select File;
            // unrecognized text falls back to None.
            _logOutput = _argsContainer.GetValueAs(ConverterArgument.Log, logString =>
            {
                if (Enum.TryParse(logString, true, out LogOutput value))
                    return value;
                return LogOutput.None;
            });
        }

        /// <summary>
        /// Reports the physical memory currently free, not the total installed.
        /// </summary>
        private ulong GetAvailableRamInBytes() => new ComputerInfo().AvailablePhysicalMemory;

        private void WriteErrorLine(string line = "")
        {
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine(line);
            Console.ResetColor();
        }

        private void WriteWarningLine(string line = "")
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.BackgroundColor = ConsoleColor.Black;
            Console.WriteLine(line);
            Console.ResetColor();
        }

        /// <summary>
        /// Resets colors so progress text never inherits the red or yellow of an earlier message.
        /// </summary>
        private void WriteProgressLine(string line = "")
        {
            Console.ResetColor();
            Console.WriteLine(line);
        }
    }
}
