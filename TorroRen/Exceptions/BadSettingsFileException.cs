using System;

namespace TorroRen.Exceptions
{
    /// <summary>
    /// The settings file could not be read as TrimStart, TrimEnd and Skip lines.
    /// </summary>
    public class BadSettingsFileException : Exception
    {
        public BadSettingsFileException(string settingsFilePath)
            : base("Bad settings file: " + settingsFilePath)
        {
        }

        public BadSettingsFileException(string settingsFilePath, Exception innerException)
            : base("Bad settings file: " + settingsFilePath, innerException)
        {
        }
    }
}
