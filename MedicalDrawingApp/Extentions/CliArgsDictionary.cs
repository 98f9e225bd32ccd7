/*
 * Turns a command-line argument array into a string dictionary and offers lookups that return
 * null, default(T) or a given fallback when a key is absent. Typed lookups either find a static
 * Parse(string) on T by reflection or run a converter the caller supplies.
 */
using System;
using System.Collections.Generic;

namespace MedicalDrawingApp.Extentions
{
    // Maps cli arguments of the form key=value, skipping the first argument
    public class CliArgsDictionary : Dictionary<string, string>
    {
        public CliArgsDictionary(string[] args) : base()
        {
            // Starting at 1 leaves args[0] out of the map, so an array of zero or one entries
            // gives an empty dictionary.
            for (int i = 1; i < args.Length; i++)
            {
                var arg = args[i];
                // An argument without '=' makes props[1] throw; any extra '=' stays in the value.
                // A repeated key makes Add throw.
                var props = arg.Split(new[] { '=' }, 2);

                Add(props[0], props[1]);
            }
        }

        public string GetValue(string key)
        {
            if (TryGetValue(key, out string value))
            {
                return value;
            }
            else
            {
                return null;
            }
        }

        public string GetValue(string key, string fallbackValue)
        {
            if (TryGetValue(key, out string value))
            {
                return value;
            }
            else
            {
                return fallbackValue;
            }
        }

        public T GetValueAs<T>(string key)
        {
            if (TryGetValue(key, out string value))
            {
                // T must have a public static Parse(string); if it has none, GetMethod returns
                // null and the Invoke call throws. For T = int and the value "42", this returns
                // 42.
                var parseMethod = typeof(T).GetMethod("Parse", new Type[] { typeof(string) });
                var result = (T)parseMethod.Invoke(null, new object[] { value });
                return result;
            }
            else
            {
                return default(T);
            }
        }

        public T GetValueAs<T>(string key, T fallbackValue)
        {
            if (TryGetValue(key, out string value))
            {
                var parseMethod = typeof(T).GetMethod("Parse", new Type[] { typeof(string) });
                var result = (T)parseMethod.Invoke(null, new object[] { value });
                return result;
            }
            else
            {
                return fallbackValue;
            }
        }


        /// <summary>
        /// The converter runs only when the key is present, so it never receives a missing value.
        /// Types without a Parse method can be read this way.
        /// </summary>
        public T GetValueAs<T>(string key, Func<string, T> transferFunc, T fallbackValue)
        {
            if (TryGetValue(key, out string value))
            {
                return transferFunc.Invoke(value);
            }
            else
            {
                return fallbackValue;
            }
        }
    }
}
