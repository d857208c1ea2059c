/*
 * Persistent name and value setting row keyed by EnSettingName, with the value kept as text and
 * read back as text through SettingsDTO. Nothing here keeps setting names unique.
 */
using TorsaRix.Enums;
using DevExpress.Xpo;

namespace TorsaRix.XPO
{
    [DeferredDeletion(false)]
    public sealed class Settings : XPObject
    {
        public Settings(Session session) : base(session) { }

        public EnSettingName SettingName
        {
            get => _SettingName;
            set => SetPropertyValue(nameof(SettingName), ref _SettingName, value);
        }
        private EnSettingName _SettingName;

        /// <summary>
        /// The value is limited to 50 characters, so longer settings would not fit the column.
        /// </summary>
        [Size(50)]
        public string? Value
        {
            get => _value;
            set => SetPropertyValue(nameof(Value), ref _value, value);
        }
        private string? _value;
    }

    public sealed class SettingsDTO
    {
        public EnSettingName SettingName { get; set; }
        public string? Value { get; set; }
    }
}
