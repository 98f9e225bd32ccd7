using System;

namespace TorroRen.Services
{
    public partial class ArgumentsContainer<T> where T : struct, Enum
    {
        /// <summary>
        /// Names and values come as two consecutive arguments, such as "Skip 5"; a name given last
        /// has no value and makes indexing throw.
        /// </summary>
        private void ParseSpacedParameters(string[] args)
        {
            for (int i = 0; i < args.Length; i += 2)
            {
                if (!Enum.TryParse(args[i], true, out T type))
                    throw new ArgumentOutOfRangeException(args[i]);

                _argsDic.Add(type, args[i + 1]);
            }
        }
    }
}
