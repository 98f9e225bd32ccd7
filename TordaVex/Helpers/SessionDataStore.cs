using System.Collections.Generic;

namespace TordaVex.Helpers
{
    /// <summary>
    /// Used to allow two separate instances of the designer communicate in various ways
    /// </summary>
    class SessionDataStore
    {
        private readonly Dictionary<string, object> _dataDic = new Dictionary<string, object>();

        /// <summary>
        /// A later call with the same key overwrites the earlier value.
        /// </summary>
        public void AddOrUpdate<T>(string key, T value)
        {
            _dataDic[key] = value;
        }
        public T Get<T>(string key, T fallbackValue)
        {
            if (_dataDic.TryGetValue(key, out object value))
                return (T)value;
            return fallbackValue;
        }
    }
}
