/*
 * Scope of a setting, matching the Local or Global names in EnSettingName.
 */
namespace TorsaRix.Enums
{
    public enum EnSettingType
    {
        Local,
        Global
    }
}
