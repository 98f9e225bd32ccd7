using TorroRen.Services.Ffmpeg;
using System;
using System.Threading.Tasks;

namespace TorroRen.Services
{
    public class VideoThumbnailImageGenerator
    {
        private readonly string videoPath;

        public VideoThumbnailImageGenerator(string videoPath)
        {
            this.videoPath = videoPath;
        }

        /// <summary>
        /// Saves the frame at the given time as an image; the format follows the file's extension.
        /// </summary>
        public async Task GenerateAsync(TimeSpan at, string outFile)
        {
            using (var command = new ExtractSingleFrameCommand(at, videoPath, outFile))
                await command.ExecuteAsync();
        }
    }
}
