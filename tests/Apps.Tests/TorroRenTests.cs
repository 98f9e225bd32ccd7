/*
 * Exercises TorroRen's argument container, its settings file and its ffmpeg frame extraction
 * command. The frame tests make a short clip with the ffmpeg on the path and drive
 * ExtractVideoFramesCommand through a subclass, FramesProbe, which runs ffmpeg with the command's
 * own arguments and routes each error-stream line into the command's parser. That parser counts
 * extracted frames and raises TimeUpdate with positions in the whole video. Every test writes into
 * its own temporary folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using TorroRen.Exceptions;
using TorroRen.Models;
using TorroRen.Services;
using TorroRen.Services.Ffmpeg;
using Xunit;

namespace Apps.Tests
{
    public class TorroRenTests
    {
        /// <summary>
        /// A new GUID-named folder on every call, so one test's files never meet another's.
        /// </summary>
        static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ggm-" + Guid.NewGuid().ToString("N"))).FullName;

        [Fact]
        public void NamedArgumentsAreReadIgnoringCase()
        {
            // With these options "-name=value" pairs are matched ignoring case, so -SKIP reaches
            // CommandLineArg.Skip, and a value such as f_%02d.png is kept untouched.
            var container = new ArgumentsContainer<CommandLineArg>(new[] { "-input=clip.mp4", "-SKIP=5", "-OutFileFormat=f_%02d.png" }, true, KeyValueSeperator.Equal);

            Assert.Equal("clip.mp4", container.GetValue(CommandLineArg.Input));
            Assert.Equal(5, container.GetIntegerValue(CommandLineArg.Skip));
            Assert.Equal("f_%02d.png", container.GetValue(CommandLineArg.OutFileFormat));
            // -Output was not passed, so its value is null.
            Assert.Null(container.GetValue(CommandLineArg.Output));
        }

        [Theory]
        [InlineData(typeof(ArgumentOutOfRangeException), "-Colour=red")]
        [InlineData(typeof(ArgumentException), "-Skip=1", "-skip=2")]
        public void UnknownOrRepeatedArgumentFails(Type error, params string[] args)
        {
            // An unknown name fails with ArgumentOutOfRangeException; the same name twice in
            // different case counts as a repeat and fails with ArgumentException.
            Assert.Throws(error, () => new ArgumentsContainer<CommandLineArg>(args, true, KeyValueSeperator.Equal));
        }

        [Fact]
        public void SettingsReadBackAsWritten()
        {
            var path = Path.Combine(NewFolder(), "clip.settings");

            // Writing and then reading the same file must restore all three values: both trims as
            // TimeSpans and the skip count.
            new Settings(TimeSpan.FromSeconds(3), TimeSpan.FromMinutes(2), 4).WriteToFile(path);
            var read = Settings.FromFile(path);

            Assert.Equal(TimeSpan.FromSeconds(3), read.TrimStart);
            Assert.Equal(TimeSpan.FromMinutes(2), read.TrimEnd);
            Assert.Equal(4, read.Skip);
        }

        [Theory]
        [InlineData("TrimStart=00:00:01\nColour=red")]
        [InlineData("Skip=many")]
        public void BadSettingsFileThrows(string text)
        {
            var path = Path.Combine(NewFolder(), "clip.settings");
            File.WriteAllText(path, text);

            // Assert.Throws needs this exact type, so an unknown key and a non-integer Skip must
            // both surface as BadSettingsFileException rather than as a plain parse error.
            Assert.Throws<BadSettingsFileException>(() => Settings.FromFile(path));
        }

        /// <summary>A 3 s, 10 fps test picture made with ffmpeg.</summary>
        static string MakeVideo(string folder)
        {
            var path = Path.Combine(folder, "clip.mp4");
            // testsrc gives 3 s at 10 fps, 30 frames of 64 x 48; the error stream is redirected so
            // ffmpeg's messages stay off the console, and a non-zero exit fails the test at once.
            var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", $"-y -v error -f lavfi -i testsrc=duration=3:size=64x48:rate=10 -pix_fmt yuv420p \"{path}\"") { RedirectStandardError = true });
            ffmpeg.WaitForExit();
            Assert.Equal(0, ffmpeg.ExitCode);
            return path;
        }

        /// <summary>
        /// Runs ffmpeg with the frames command's arguments and feeds its error stream back, as
        /// ExecuteAsync does (which needs WPF for its log window).
        /// </summary>
        class FramesProbe : ExtractVideoFramesCommand
        {
            /// <summary>
            /// The pattern is fixed at img_%03d.jpg so the test can predict the file names.
            /// </summary>
            public FramesProbe(string video, string output, TimeSpan from, TimeSpan to, int skip)
                : base(video, output, "img_%03d.jpg", from, to, skip) { }

            public void Run()
            {
                var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", BuildArguments()) { RedirectStandardError = true });
                ffmpeg.ErrorDataReceived += (sender, e) => OnNewErrorLine(e.Data);
                ffmpeg.BeginErrorReadLine();
                // The parameterless WaitForExit also waits for the asynchronous error reads to
                // end, so every line has been parsed before OnExecuteFinished runs.
                ffmpeg.WaitForExit();
                OnExecuteFinished();
            }

            /// <summary>
            /// Hands the parser a line without running ffmpeg.
            /// </summary>
            public void Feed(string line) => OnNewErrorLine(line);
        }

        [Fact]
        public void FramesCommandExtractsEverySkipthFrameBetweenTheTrims()
        {
            var folder = NewFolder();
            var output = Directory.CreateDirectory(Path.Combine(folder, "frames")).FullName;
            // Trims from 1 s to 3 s with a skip of 4; TotalFramesCount comes from these values
            // alone, before ffmpeg runs, and must later equal the frames reported.
            var command = new FramesProbe(MakeVideo(folder), output, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(3), 4);

            // 10 fps over 2 s, every 4th frame
            Assert.Equal(5u, command.TotalFramesCount);
            command.Run();

            // ffmpeg numbers the pattern from 1, giving img_001 to img_005; sorting makes the
            // check independent of directory order.
            var names = Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(n => n).ToArray();
            Assert.Equal(new[] { "img_001.jpg", "img_002.jpg", "img_003.jpg", "img_004.jpg", "img_005.jpg" }, names);
            Assert.Equal(5u, command.FramesExtracted);
            Assert.Equal(command.FramesExtracted, command.TotalFramesCount);
        }

        [Fact]
        public void ProgressLinesGiveFramesAndPositionInTheWholeVideo()
        {
            // The 10 s and 60 s trims lie beyond the 3 s clip, which does not matter because
            // ffmpeg is never run here: lines are fed straight in.
            var probe = new FramesProbe(MakeVideo(NewFolder()), "out", TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(60), 1);
            var positions = new System.Collections.Generic.List<TimeSpan>();
            probe.TimeUpdate += (sender, time) => positions.Add(time);

            // frame= sets FramesExtracted to 2716, and time= counts from the trim start, so 45.24
            // s plus the 10 s trim gives a TimeUpdate at 55.24 s.
            probe.Feed("frame= 2716 fps= 68 q=31.0 size=N/A time=00:00:45.24 bitrate=N/A dup=0 drop=88592 speed=  1.5x");
            // A line without progress fields must change nothing, so exactly one position is
            // recorded.
            probe.Feed("Press [q] to stop");

            Assert.Equal(2716u, probe.FramesExtracted);
            Assert.Equal(new[] { TimeSpan.FromSeconds(55.24) }, positions);
        }
    }
}
