using System;

namespace ixrinia.Configuration
{
    /// <summary>
    /// Extension methods to make working with INIs easier.
    /// </summary>
    public static class IniFileExtensions
    {
        /// <summary>
        /// Get the value of the specified setting as an enum.
        /// </summary>
        /// <typeparam name="TType">The enum to return the value to.</typeparam>
        /// <param name="iniFile">The INI file to load from.</param>
        /// <param name="section">The section the setting is located in.</param>
        /// <param name="key">The key that the setting is located under.</param>
        /// <param name="defaultValue">The value to return if the specified setting doesn't exist in the INI file.</param>
        /// <returns>The specified enum value read from the INI.</returns>
        public static TType GetEnum<TType>(this IIniFile iniFile, string section, string key, TType defaultValue) where TType : struct, IConvertible
        {
            // The default goes through GetInt, so a missing key returns defaultValue only if it is
            // a defined member.
            var value = iniFile.GetInt(section, key, Convert.ToInt32(defaultValue));

            if (Enum.IsDefined(typeof(TType), value))
            {
                return (TType)Enum.ToObject(typeof(TType), value);
            }

            // An undefined stored value yields default(TType), not defaultValue.
            return default;
        }
    }
}
