/*
 * Runs a converter assembly's entry point with its console redirected and returns what it printed.
 * Run makes a fresh application domain, creates a ProgramRunner proxy inside it, and calls RunHere
 * across the domain boundary. The domain is then unloaded, so static state does not carry into the
 * next run. Tests run one at a time because of the assembly attribute.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Converters.Tests
{
    /// <summary>
    /// Runs a converter's own Main with the console captured, each run in an application domain of
    /// its own: the programs keep their arguments in static fields.
    /// </summary>
    class ProgramRunner : MarshalByRefObject
    {
        public static string Run(string assemblyName, string input, params string[] args)
        {
            var domain = AppDomain.CreateDomain(assemblyName, null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                var runner = (ProgramRunner)domain.CreateInstanceAndUnwrap(typeof(ProgramRunner).Assembly.FullName, typeof(ProgramRunner).FullName);
                return runner.RunHere(assemblyName, input, args);
            }
            finally
            {
                // In finally, so the domain is unloaded even when the program's Main throws.
                AppDomain.Unload(domain);
            }
        }

        public string RunHere(string assemblyName, string input, string[] args)
        {
            var entryPoint = Assembly.Load(assemblyName).EntryPoint;
            var output = new StringWriter();
            Console.SetOut(output);
            // A null input becomes an empty reader, so a program that reads the console sees end
            // of input at once.
            Console.SetIn(new StringReader(input ?? ""));
            // The string array goes inside an object array so that it reaches Main(string[]) as
            // its one argument. A parameterless Main is invoked with null.
            entryPoint.Invoke(null, entryPoint.GetParameters().Length == 0 ? null : new object[] { args });
            Console.Out.Flush();
            return output.ToString();
        }

        public static string NewFolder()
        {
            // The "N" format gives the GUID as 32 hex digits with no hyphens, which keeps each
            // test's folder unique.
            var path = Path.Combine(Path.GetTempPath(), "ggm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
