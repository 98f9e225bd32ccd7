// Stand-in for the Windows API Code Pack's ShellFile (not served by any registry here): only the
// video properties that TorroRen reads, taken from the file itself with ffprobe through the
// served package FFMpegCore, in the shell's units.
using System;
using FFMpegCore;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellFile : IDisposable
    {
        public ShellFileProperties Properties { get; }

        private ShellFile(ShellFileProperties properties)
        {
            Properties = properties;
        }

        public static ShellFile FromFilePath(string path)
        {
            var analysis = FFProbe.Analyse(path);
            var frameRate = analysis.PrimaryVideoStream?.AverageFrameRate;
            return new ShellFile(new ShellFileProperties(
                frameRate == null ? null : (uint?)Math.Round(frameRate.Value * 1000),
                (ulong)analysis.Duration.Ticks));
        }

        public void Dispose()
        {
        }
    }
}
