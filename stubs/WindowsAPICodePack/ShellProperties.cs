// Stand-in for the Windows API Code Pack's shell property system (not served by any registry
// here): the two properties that TorroRen reads.
namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem
{
    public class ShellProperty<T>
    {
        public T Value { get; }

        internal ShellProperty(T value)
        {
            Value = value;
        }
    }

    public class ShellFileProperties
    {
        public SystemProperties System { get; }

        internal ShellFileProperties(uint? frameRate, ulong? duration)
        {
            System = new SystemProperties(frameRate, duration);
        }
    }

    public class SystemProperties
    {
        public VideoProperties Video { get; }
        public MediaProperties Media { get; }

        internal SystemProperties(uint? frameRate, ulong? duration)
        {
            Video = new VideoProperties { FrameRate = new ShellProperty<uint?>(frameRate) };
            Media = new MediaProperties { Duration = new ShellProperty<ulong?>(duration) };
        }
    }

    public class VideoProperties
    {
        /// <summary>Frames per 1000 seconds.</summary>
        public ShellProperty<uint?> FrameRate { get; internal set; }
    }

    public class MediaProperties
    {
        /// <summary>In 100-nanosecond units.</summary>
        public ShellProperty<ulong?> Duration { get; internal set; }
    }
}
