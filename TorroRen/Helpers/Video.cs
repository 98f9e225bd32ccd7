/*
 * Reads a video's frame rate and duration from Windows shell properties.
 */
using System;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

namespace TorroRen.Helpers
{
    public static class Video
    {
        public static double GetFrameRate(string videoFilePath)
        {
            using (ShellFile shellFile = ShellFile.FromFilePath(videoFilePath))
            {
                double frameRate = Convert.ToDouble(shellFile.Properties.System.Video.FrameRate.Value);
                // The shell stores frames per thousand seconds, so 29970 becomes 29.97 and rounds
                // to 30.
                return Math.Round(frameRate / 1000);
            }
        }

        public static TimeSpan GetDuration(string videoFilePath)
        {
            using (ShellFile shellFile = ShellFile.FromFilePath(videoFilePath))
            {
                // Duration is in 100-nanosecond units; .Value on a missing property throws
                // InvalidOperationException.
                ulong nano100 = shellFile.Properties.System.Media.Duration.Value.Value;
                double ms = Convert100NanosecondsToMilliseconds(nano100);
                return TimeSpan.FromMilliseconds(ms);
            }
        }

        /// <summary>
        /// One 100 ns unit is 0.0001 ms, so 600,000,000 becomes 60,000 ms, which is one minute.
        /// </summary>
        public static double Convert100NanosecondsToMilliseconds(ulong nanoseconds)
            => nanoseconds * 0.0001;
    }
}
