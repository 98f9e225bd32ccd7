using System;

namespace ImageToMultiFrameDicomConverter.Core.Services
{
    public partial class ArgumentsContainer<T> where T: struct, Enum
    {
        /// <summary>
        /// Names and values come as two consecutive arguments, such as "Input C:\images".
        /// </summary>
        private void ParseSpacedParameters(String[] args)
        {
            for (var i = 0; i < args.Length; i += 2)
            {
                // Name matching ignores case; a name that is not a member of T throws instead of
                // being skipped.
                if (!Enum.TryParse(args[i], true, out T argEnum))
                    throw new ArgumentOutOfRangeException(args[i]);

                // A name given last has no value, so index i + 1 is out of range. A repeated name
                // throws on Add.
                _argsDic.Add(argEnum, args[i + 1]);
            }
        }
    }
}
