/*
 * Runs ffmpeg to save every skip-th frame between from and to as images in a folder, reporting
 * progress as it goes. The constructor estimates the frame total up front. While ffmpeg runs, each
 * stderr progress line updates FramesExtracted and raises TimeUpdate. On a normal finish, the
 * estimate is replaced by the real count.
 */
using TorroRen.Helpers;
using System;
using System.Linq;
using System.Windows;

namespace TorroRen.Services.Ffmpeg
{
    public class ExtractVideoFramesCommand : FfmpegCommand
    {
        private readonly string inputVideoPath;
        private readonly string outFolderPath;
        private readonly string outFileFormat;
        private readonly TimeSpan from;
        private readonly TimeSpan to;
        private readonly int skip;

        public uint FramesExtracted { get; private set; }
        public uint TotalFramesCount { get; private set; }
        public event EventHandler<TimeSpan> TimeUpdate;

        public ExtractVideoFramesCommand(string inputVideoPath, string outFolderPath, string outFileFormat,
            TimeSpan from, TimeSpan to, int frameSkip)
        {
            this.inputVideoPath = inputVideoPath;
            this.outFolderPath = outFolderPath;
            this.outFileFormat = outFileFormat;
            this.from = from;
            this.to = to;
            this.skip = frameSkip;

            double frameRate = Video.GetFrameRate(inputVideoPath);
            double duration = (to - from).TotalSeconds;
            // For example, 30 fps over 00:00:10 to 00:01:10 (60 s) with skip 5 gives 30 × 60 / 5 =
            // 360; skip must be positive.
            double total = frameRate * duration / skip;
            TotalFramesCount = Convert.ToUInt32(Math.Floor(total));
        }

        protected override string BuildArguments()
        {
            string pathStart = $"{outFolderPath}/{outFileFormat}";
            // The filter keeps frames whose index n is a multiple of skip (0, 5, 10 for skip 5),
            // and -vsync vfr stops ffmpeg filling the gaps with duplicates; outFileFormat is the
            // image name pattern inside outFolderPath.
            return $"-y -ss {from.ToHHMMSSString()} -to {to.ToHHMMSSString()} -i \"{inputVideoPath}\" -vf \"select = not(mod(n\\, {skip}))\"" +
                $" -vsync vfr -q:v 2 \"{pathStart}\"";
        }

        protected override void OnNewErrorLine(string line)
        {
            try
            {
                FireTimeEvent(line);
                SetFramesCount(line);
            }
            catch
            {
                // ignored
            }
        }

        protected override void OnExecuteFinished()
        {
            TotalFramesCount = FramesExtracted;
        }

        private void SetFramesCount(string line)
        {
            try
            {
                //Example Line frame=1234 fps=73
                int frameStartIndex = line.IndexOf("frame=") + "frame=".Length;
                int frameEndIndex = line.IndexOf("fps");
                int numberLength = frameEndIndex - frameStartIndex;
                string framesString = line.Substring(frameStartIndex, numberLength);
                FramesExtracted = UInt32.Parse(framesString);
            }catch
            {
                //ignored
            }
        }

        private void FireTimeEvent(string line)
        {
            try
            {
                //Example line 'frame=2716 fps= 68 q=31.0 size=N/A time=00:00:45.24 bitrate=N/A dup=0 drop=88592 speed=  1.5x'
                int timeIndex = line.IndexOf("time=") + "time=".Length;
                string time = line.Substring(timeIndex, 11);
                TimeSpan timeSpan = TimeSpan.Parse(time);
                // With -ss before -i, ffmpeg's time counts from the seek point, so from 00:01:00
                // and time=00:00:45.24 report 00:01:45.24.
                TimeUpdate?.Invoke(this, from + timeSpan);
            }
            catch
            {
                //ignored
            }
        }
    }
}
