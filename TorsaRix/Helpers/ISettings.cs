/*
 * Reads and writes setting values keyed by EnSettingName, with the caller choosing the type.
 */
using TorsaRix.Enums;

namespace TorsaRix.Helpers
{
    public interface ISettings
    {
        void SetSettingValue(EnSettingName settingName, object value);
        T GetSettingValue<T>(EnSettingName settingName);
    }
}
