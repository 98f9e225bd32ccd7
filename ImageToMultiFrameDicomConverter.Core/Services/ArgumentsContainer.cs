/*
 * Parses command-line arguments once, in the constructor, into a dictionary keyed by members of
 * the enum T. Each argument is split on the chosen separator, and its name is matched to a T
 * member without regard to case. The value getters return null for an absent key. GetValueAs
 * instead passes null to its converter.
 */
using ImageToMultiFrameDicomConverter.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ImageToMultiFrameDicomConverter.Core.Services
{
    public partial class ArgumentsContainer<T> where T: struct, Enum
    {
        /// <summary>
        /// Holds at most one value per enum member, so a repeated argument makes Add throw during
        /// parsing.
        /// </summary>
        Dictionary<T, String> _argsDic = new Dictionary<T, String>();
        readonly bool _dashedParameters;
        readonly KeyValueSeperator _seperator;

        public ArgumentsContainer(String[] args, bool dashedParameters, KeyValueSeperator seperator)
        {
            _dashedParameters = dashedParameters;
            _seperator = seperator;
            ParseArguments(args);
        }

        public int ArgsCount
        {
            get => _argsDic.Count;
        }

        public bool ContainsArg(T argType) => _argsDic.ContainsKey(argType);

        public bool ContainsAllArgs(params T[] types)
        {
            foreach (var type in types)
            {
                if (!_argsDic.Keys.Any(k => k.Equals(type))) return false;
            }
            return true;
        }

        public String GetValue(T argKey)
        {
            if (!_argsDic.ContainsKey(argKey)) return null;

            return _argsDic[argKey];
        }

        public Nullable<int> GetIntegerValue(T argKey)
        {
            if (!_argsDic.ContainsKey(argKey)) return null;
            // A value that is not an integer throws a FormatException rather than returning null.
            return int.Parse(_argsDic[argKey]);
        }
        public Nullable<double> GetDoubleValue(T argKey)
        {
            if (!_argsDic.ContainsKey(argKey)) return null;
            // Parsing uses the current culture, so whether "1.5" parses depends on the locale's
            // decimal separator.
            return double.Parse(_argsDic[argKey]);
        }

        public Nullable<bool> GetBoolValue(T argKey)
        {
            if (!_argsDic.ContainsKey(argKey)) return null;
            return bool.Parse(_argsDic[argKey]);
        }

        public TValue GetValueAs<TValue>(T argKey, Func<String, TValue> transferFunction)
        {
            // When the key is missing, value stays null and is still passed to the converter.
            _argsDic.TryGetValue(argKey, out var value);

            return transferFunction.Invoke(value);
        }

        private void ParseArguments(string[] args)
        {
            if (_dashedParameters)
                ParseDashedParameters(args);
            else
                ParseSpacedParameters(args);
        }

        private void ParseDashedParameters(String[] args)
        {
            foreach (var arg in args)
            {
                String[] splitedParams;
                if (_seperator == KeyValueSeperator.Equal)
                {
                    splitedParams = arg.Split('=');
                }
                else if (_seperator == KeyValueSeperator.Space)
                {
                    splitedParams = arg.Split(' ');
                }
                else
                    throw new InvalidOperationException();

                // Substring(1) drops the leading dash, so "-Width=512" split on '=' gives the name
                // "Width" and the value "512".
                String argName = _dashedParameters ? splitedParams[0].Substring(1) : splitedParams[0];
                if (!Enum.TryParse(argName, true, out T argEnum))
                    throw new ArgumentOutOfRangeException(splitedParams[0]);

                // Only the second piece is stored, so "-a=b=c" keeps "b". An argument without the
                // separator has no second piece, and indexing it throws.
                _argsDic.Add(argEnum, splitedParams[1]);
            }
        }
    }
}
