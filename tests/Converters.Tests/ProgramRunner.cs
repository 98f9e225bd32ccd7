using System;
using System.IO;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Converters.Tests
{
    /// <summary>
    /// Runs a converter's own Main in this process, with the console captured.
    /// </summary>
    static class ProgramRunner
    {
        public static string Run(string assemblyName, string input, params string[] args)
        {
            var entryPoint = Assembly.Load(assemblyName).EntryPoint;
            var output = new StringWriter();
            var oldOut = Console.Out;
            var oldIn = Console.In;
            Console.SetOut(output);
            Console.SetIn(new StringReader(input ?? ""));
            try
            {
                entryPoint.Invoke(null, entryPoint.GetParameters().Length == 0 ? null : new object[] { args });
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetIn(oldIn);
            }
            return output.ToString();
        }

        public static string NewFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), "ggm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
