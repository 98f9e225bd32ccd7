/*
 * Checks MedicalDrawingApp's key=value argument reader, which skips the program path given first,
 * and the Stack Remove extension used when a drawn shape is erased.
 */
using System.Collections.Generic;
using MedicalDrawingApp.Extentions;
using MedicalDrawingApp.Helpers;
using Xunit;

namespace Apps.Tests
{
    public class MedicalDrawingAppTests
    {
        [Fact]
        public void KeyValueArgumentsAfterTheProgramAreRead()
        {
            // Keys differ from the enum names, so ImageLocation is read as
            // CliArguments.ImageFilePath; a key not given yields the supplied fallback, or null
            // without one.
            var args = new CliArgsDictionary(new[] { "MedicalDrawingApp.exe", "ImageLocation=C:\\scan.png", "InitialFontSize=20" });

            Assert.Equal("C:\\scan.png", args.GetValue(CliArguments.ImageFilePath));
            Assert.Equal(20, args.GetValueAs<int>(CliArguments.InitialFontSize));
            Assert.Equal("Pen", args.GetValue(CliArguments.InitialDrawingTool, "Pen"));
            Assert.Null(args.GetValue(CliArguments.FormFilePath));
        }

        [Fact]
        public void ErasedShapeLeavesTheUndoStackInOrder()
        {
            // The array is pushed in order, so the last "star" is on top; Remove drops only that
            // topmost match, and ToArray lists top first, so star, text, star, line becomes text,
            // star, line.
            var undo = new Stack<string>(new[] { "line", "star", "text", "star" });

            undo.Remove("star");

            Assert.Equal(new[] { "text", "star", "line" }, undo.ToArray());
        }
    }
}
