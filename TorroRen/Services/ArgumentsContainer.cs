/*
 * Parses command-line arguments once, in the constructor, into a dictionary keyed by the enum T.
 * It then answers lookups with the raw string or with a parsed int, double or bool. Each typed
 * getter returns null when the key is absent and throws when the text does not parse.
 */
using TorroRen.Helpers;
using TorroRen.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorroRen.Services
{
    public partial class ArgumentsContainer<T> where T : struct, Enum
    {
        private readonly bool _dashedParameters;
        private readonly KeyValueSeperator _seperator;
        private Dictionary<T, string> _argsDic = new Dictionary<T, string>();

        public int ArgsCount => _argsDic.Count;

        public ArgumentsContainer(string[] args, bool dashedParameters, KeyValueSeperator seperator)
        {
            _dashedParameters = dashedParameters;
            _seperator = seperator;
            ParseArguments(args);
        }

        public bool ContainsArg(T argType)
        {
            return _argsDic.ContainsKey(argType);
        }

        public bool ContainsAllArgs(params T[] types)
        {
            foreach (T type in types)
            {
                // An empty list of types returns true.
                if (!_argsDic.Keys.Any(k => k.Equals(type)))
                    return false;
            }
            return true;
        }

        public string GetValue(T argKey)
        {
            if (!_argsDic.ContainsKey(argKey))
                return null;
            return _argsDic[argKey];
        }

        public int? GetIntegerValue(T argKey)
        {
            if (!_argsDic.ContainsKey(argKey))
                return null;
            // Parses with the current culture; non-numeric text throws FormatException.
            return Int32.Parse(_argsDic[argKey]);
        }

        public double? GetDoubleValue(T argKey)
        {
            if (!_argsDic.ContainsKey(argKey))
                return null;
            return Double.Parse(_argsDic[argKey]);
        }

        public bool? GetBoolValue(T argKey)
        {
            if (!_argsDic.ContainsKey(argKey))
                return null;
            return Boolean.Parse(_argsDic[argKey]);
        }

        public TValue GetValueAs<TValue>(T argKey, Func<string, TValue> transferFunction)
        {
            string value;
            // A missing key leaves value null, and transferFunction still runs with that null.
            _argsDic.TryGetValue(argKey, out value);
            return transferFunction.Invoke(value);
        }

        private void ParseArguments(string[] args)
        {
            if (_dashedParameters)
                ParseDashedParameters(args);
            else
                ParseSpacedParameters(args);
        }

        private void ParseDashedParameters(string[] args)
        {
            foreach (string arg in args)
            {
                string[] splitArgs;

                if (_seperator == KeyValueSeperator.Equal)
                    splitArgs = arg.Split('=');
                else if (_seperator == KeyValueSeperator.Space)
                    splitArgs = arg.Split(' ');
                else
                    throw new InvalidOperationException();

                // This method only runs when dashed parameters are on, so the leading character is
                // always dropped.
                string name = _dashedParameters ? splitArgs[0].Substring(1) : splitArgs[0];

                // Matching ignores case: with the Equal separator, -skip=5 splits into -skip and
                // 5, the name skip matches a member called Skip, and 5 is stored.
                if (!Enum.TryParse(name, true, out T type))
                    throw new ArgumentOutOfRangeException(splitArgs[0]);

                // A repeated key makes Add throw ArgumentException, and an argument without the
                // separator throws IndexOutOfRangeException. Text after a second separator is
                // dropped, so -x=a=b stores a.
                _argsDic.Add(type, splitArgs[1]);
            }
        }
    }
}
