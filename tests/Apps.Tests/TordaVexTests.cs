/*
 * Checks TordaVex's command-line reader and its form XML reader. CliArgs takes the program path
 * first, then flags with values or bare switches such as -DICOM, and Validate requires both -src
 * and -form. FormXmlDeserializer reads a form's SizePresets section into a dictionary keyed first
 * by target, then by size.
 */
using System;
using System.IO;
using TordaVex.Helpers;
using TordaVex.Models;
using TordaVex.Services;
using TordaVex.UserControls;
using Xunit;

namespace Apps.Tests
{
    public class TordaVexTests
    {
        [Fact]
        public void ArgumentsGiveTheirValuesOrFallbacks()
        {
            var args = new CliArgs(new[] { "TordaVex.exe", "-src", "scan.png", "-form", "form.xml", "-viewScale", "1.5", "-DICOM" });

            args.Validate();
            Assert.Equal("scan.png", args.GetValue("-src"));
            Assert.Equal(1.5, args.GetValue("-viewScale", 1.0, double.Parse));
            // -x is never passed, so the fallback 7.0 is returned.
            Assert.Equal(7.0, args.GetValue("-x", 7.0, double.Parse));
            Assert.True(args.Contains("-DICOM"));
        }

        [Theory]
        [InlineData("No CLI arguments passed")]
        [InlineData("Image path not specified", "-form", "form.xml")]
        [InlineData("Form path not specified", "-src", "scan.png")]
        public void ValidationNamesTheMissingArgument(string error, params string[] args)
        {
            // With no arguments at all the first message is expected; each other case passes only
            // one of the two required flags.
            var thrown = Assert.Throws<ArgumentException>(() => new CliArgs(args).Validate());

            Assert.StartsWith(error, thrown.Message);
        }

        [Fact]
        public void SizePresetsAreReadBackFromTheForm()
        {
            // A fresh GUID-named file per run, so runs never share a form.
            var path = Path.Combine(Path.GetTempPath(), "ggm-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, @"<Form Version=""2.0""><OneLineText Xpos=""1"" Ypos=""2"" Width=""80"" ViewMode=""None"" />
<SizePresets><Preset Target=""MultiLineText"" Size=""Small"" Width=""120.5"" FontSize=""12"" Lines=""3"" InputMode=""Integers"" />
<Preset Target=""CheckBox"" Size=""Large"" Width=""40"" /></SizePresets></Form>");

            using var deserializer = new FormXmlDeserializer(path);
            var presets = deserializer.ReadAllSizePresets();

            var small = presets[SizePresetTarget.MultiLineText][ItemSizePreset.Small];
            Assert.Equal(120.5, small.Width);
            Assert.Equal(12, small.FontSize);
            Assert.Equal(3, small.Lines);
            Assert.Equal(TextInputMode.Integers, small.InputMode);
            // A size not written for a target reads as a null entry, a missing attribute such as
            // the CheckBox preset's FontSize reads as null, and a target with no preset at all is
            // absent from the dictionary.
            Assert.Null(presets[SizePresetTarget.MultiLineText][ItemSizePreset.Large]);
            Assert.Null(presets[SizePresetTarget.CheckBox][ItemSizePreset.Large].FontSize);
            Assert.False(presets.ContainsKey(SizePresetTarget.Dropdown));
        }
    }
}
