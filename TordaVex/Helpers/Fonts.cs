/*
 * Fixed, shared list of six font families, built once when the class is first used.
 */
using System.Windows.Media;

namespace TordaVex.Helpers
{
    public static class Fonts
    {
        public static readonly FontFamily[] All = new FontFamily[]
        {
            new FontFamily("Arial"),
            new FontFamily("Courier New"),
            new FontFamily("Lucida Console"),
            new FontFamily("Tahoma"),
            new FontFamily("Times New Roman"),
            new FontFamily("Verdana")
        };
    }
}
