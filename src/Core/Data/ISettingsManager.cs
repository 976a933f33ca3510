/*
 * Typed key-value storage contract; SettingsManager implements it over shared preferences.
 */
namespace JallaTra.Core.Data
{
    public interface ISettingsManager
    {
        T Read<T>(string key);
        void Write<T>(string key, T value);
    }
}
