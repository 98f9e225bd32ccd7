/*
 * Builds the ffmpeg arguments that save the single frame at FrameAt from a video to an image file.
 */
using TorroRen.Helpers;
using System;

namespace TorroRen.Services.Ffmpeg
{
    public class ExtractSingleFrameCommand : FfmpegCommand
    {
        public TimeSpan FrameAt { get; }
        public string VidFilePath { get; }
        public string OutFilePath { get; }

        public ExtractSingleFrameCommand(TimeSpan frameAt, string vidFilePath, string outFilePath)
        {
            FrameAt = frameAt;
            VidFilePath = vidFilePath;
            OutFilePath = outFilePath;
        }

        protected override string BuildArguments()
        {
            // -ss before -i seeks the input; ToHHMMSSString drops fractions, so 00:01:05.7 grabs
            // the frame at 00:01:05.
            return $"-y -ss {FrameAt.ToHHMMSSString()} -i \"{VidFilePath}\" -vframes 1 -q:v 2 \"{OutFilePath}\"";
        }
    }
}
