/*
 * Wraps the raw command-line array and looks up named switches, where a switch's value is the
 * token right after its name. The constants are the switch names it checks for. Lookups always use
 * the first occurrence of a name. Validate only requires that the image and form switches appear,
 * not that they carry values.
 */
using System;
using System.Linq;

namespace TordaVex.Helpers
{
    class CliArgs
    {

        public const string ImgPathArgName = "-src";
        public const string FormPathArgName = "-form";
        public const string WindowXArgName = "-x";
        public const string WindowYArgName = "-y";
        public const string ViewScaleOverrideArgName = "-viewScale";
        public const string DicomArgName = "-DICOM";
        public const string CustomDicomMacrosArgName = "-CustomMacros";

        private readonly string[] _cliArgs;

        public CliArgs(string[] args)
        {
            _cliArgs = args;
        }

        public bool Contains(string argName) => _cliArgs.Contains(argName);
        /// <summary>
        /// Returns the token after the first match, or the fallback when the name is absent. A name
        /// given as the last token throws IndexOutOfRangeException.
        /// </summary>
        public string GetValue(string argName, string fallback = null)
        {
            if (_cliArgs.Contains(argName))
                return _cliArgs[Array.IndexOf(_cliArgs, argName) + 1];
            return fallback;
        }
        public T GetValue<T>(string argName, T fallback, Func<string, T> transferFunction)
        {
            // A null transferFunction is only rejected when the argument is present; otherwise the
            // fallback is returned without checking it.
            if (_cliArgs.Contains(argName))
            {
                var str = _cliArgs[Array.IndexOf(_cliArgs, argName) + 1];

                if (transferFunction == null)
                    throw new ArgumentNullException(nameof(transferFunction));

                // The raw token is converted here, so "-x 200" with int.Parse gives 200; any
                // exception from the converter passes through.
                return transferFunction(str);
            }
            return fallback;
        }

        public void Validate()
        {
            // Null or empty input is rejected first, because the Contains calls below would throw
            // on a null array.
            if (_cliArgs == null || _cliArgs.Length == 0)
                throw new ArgumentException($"No CLI arguments passed. please specify at least an image path using {ImgPathArgName} and a form path using {FormPathArgName}");
            if (!_cliArgs.Contains(ImgPathArgName))
                throw new ArgumentException($"Image path not specified, use {ImgPathArgName} [image path] to pass an image path");
            if (!_cliArgs.Contains(FormPathArgName))
                throw new ArgumentException($"Form path not specified, use {FormPathArgName} [form path] to pass a form path");
        }
    }
}
