/*
 * Holds the trim range and frame skip, read from and written to a text file of Key=value lines.
 * FromFile starts from an empty instance, so keys absent from the file stay TimeSpan.Zero and 0. A
 * later duplicate key overwrites an earlier one.
 */
using TorroRen.Exceptions;
using System;
using System.IO;

namespace TorroRen.Models
{
    public class Settings
    {
        public TimeSpan TrimStart { get; set; }
        public TimeSpan TrimEnd { get; set; }
        public int Skip { get; set; }

        public Settings(TimeSpan trimStart, TimeSpan trimEnd, int skip)
        {
            TrimStart = trimStart;
            TrimEnd = trimEnd;
            Skip = skip;
        }

        private Settings()
        { }

        /// <summary>
        /// A Skip of -1 marks these settings as invalid.
        /// </summary>
        public static Settings InvalidSettings = new Settings(TimeSpan.Zero, TimeSpan.Zero, -1);

        public static Settings FromFile(string settingsFilePath)
        {
            var settings = new Settings();
            try
            {
                string[] lines = File.ReadAllLines(settingsFilePath);

                foreach (string line in lines)
                {
                    string[] property = line.Split('=');

                    if (property[0] == "TrimStart")
                        settings.TrimStart = TimeSpan.Parse(property[1]);
                    else if (property[0] == "TrimEnd")
                        settings.TrimEnd = TimeSpan.Parse(property[1]);
                    else if (property[0] == "Skip")
                        settings.Skip = Int32.Parse(property[1]);
                    else
                        throw new BadSettingsFileException(settingsFilePath);
                }

                return settings;
            }
            catch (Exception ex)
            {
                throw new BadSettingsFileException(settingsFilePath, ex);
            }
        }
        public void WriteToFile(string filePath)
        {
            // hh:mm:ss drops days and fractions, so 00:01:05.7 is saved as 00:01:05, which
            // FromFile parses back.
            File.WriteAllLines(filePath, new string[] {
                $"TrimStart={this.TrimStart:hh\\:mm\\:ss}",
                $"TrimEnd={this.TrimEnd:hh\\:mm\\:ss}",
                $"Skip={this.Skip}"
            });
        }
    }
}
