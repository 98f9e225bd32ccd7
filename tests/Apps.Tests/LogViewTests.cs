/*
 * Checks two LogView string extensions: which highlight word a log line holds, and the capitalised
 * colour name built from a colour argument.
 */
using System.Collections.Generic;
using LogView.Extentions;
using Xunit;

namespace Apps.Tests
{
    public class LogViewTests
    {
        [Theory]
        [InlineData("2026-12-14 ERROR disk full", "error")]
        [InlineData("an error, then a Warning", "warning")]
        [InlineData("all fine", null)]
        public void LineTakesTheFirstHighlightWordItHoldsIgnoringCase(string line, string expected)
        {
            // The list order, not the position in the line, picks the result: the second case
            // holds "error" before "Warning" yet gives "warning", which is listed first.
            var words = new List<string> { "warning", "error" };

            Assert.Equal(expected, line.ContainsWhich(words));
        }

        [Theory]
        [InlineData("red", "Red")]
        [InlineData("", "")]
        public void ColourArgumentIsCapitalisedToItsColourName(string argument, string expected)
        {
            // An empty argument must come back empty rather than fail.
            Assert.Equal(expected, argument.CapitalizeFirstLetter());
        }
    }
}
