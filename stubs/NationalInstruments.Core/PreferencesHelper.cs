// Stands in for the host framework's NationalInstruments.Core.PreferencesHelper: the user-preference store,
// here kept in memory for the life of the process, one value per owner type and key.
using System;
using System.Collections.Generic;

namespace NationalInstruments.Core
{
    public static class PreferencesHelper
    {
        private static readonly Dictionary<(Type, string), object> _preferences = new Dictionary<(Type, string), object>();

        /// <summary>The value stored for the owner and key, or <paramref name="defaultValue"/> when none is.</summary>
        public static T GetPreference<T>(Type owner, string key, T defaultValue)
        {
            lock (_preferences)
            {
                return _preferences.TryGetValue((owner, key), out object value) ? (T)value : defaultValue;
            }
        }

        public static void SetPreference<T>(Type owner, string key, T value)
        {
            lock (_preferences)
            {
                _preferences[(owner, key)] = value;
            }
        }
    }
}
