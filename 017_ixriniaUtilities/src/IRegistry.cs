namespace ixrinia.Utilities;

/// <summary>
/// Registry access that goes through sections and typed values.
/// </summary>
public interface IRegistry
{
    /// <summary> 
    /// Reads a named (registry key) value type and data from the registry.
    /// </summary> 
    RegistryValue[] EnumerateValues(RegistrySection section, string key);

    /// <summary> 
    /// Sets the specified registry key. 
    /// </summary> 
    void SetValue(RegistrySection section, string key, string name, RegistryType type, object value, RegistryOption option = RegistryOption.CreateAlways);

    /// <summary> 
    /// Retrieves the specified registry key. 
    /// </summary> 
    object GetValue(RegistrySection section, string key, string name, RegistryType type);

    /// <summary> 
    /// Retrieves the specified registry key.
    /// </summary> 
    /// <exception cref="PlatformNotSupportedException">If running on a platform that isn't Windows.</exception>
    bool TryGetValue(RegistrySection section, string key, string name, RegistryType type, out object value);

    /// <summary> 
    /// Deletes the specified registry value. 
    /// </summary> 
    void DeleteValue(RegistrySection section, string key, string name);

    /// <summary> 
    /// Deletes the specified registry key. 
    /// </summary> 
    void DeleteKey(RegistrySection section, string key);
}
