using System.Runtime.CompilerServices;
using TorsaRix.Enums;
using TorsaRix.Helpers;
using TorsaRix.XPO;
using DevExpress.Data.Filtering;

namespace GarteZo.Services
{
    public class SettingsService : ISettings
    {
        /// <summary>
        /// Inserts or updates a row for each setting name. A null value is stored as an empty
        /// string, and other values are stored using ToString.
        /// </summary>
        public void SetSettingValue(EnSettingName settingName, object value)
        {
            using var uow = ConnectionHelper.GetLocalUnitOfWork();

            Settings? settings = uow.FindObject<Settings>(CriteriaOperator.Parse("SettingName == ?", settingName));

            if (settings == null)
            {
                settings = new Settings(uow);
                settings.SettingName = settingName;
            }

            settings.Value = value == null ? string.Empty : value.ToString()!;

            uow.CommitChanges();
        }

        /// <summary>
        /// If the setting is missing, it returns an empty string for string types, the enum value 0
        /// for PrinterType or an enum type, and 0 converted to T for everything else. For a type
        /// that cannot be converted, Convert will throw.
        /// </summary>
        public T GetSettingValue<T>(EnSettingName settingName)
        {
            Settings? settings;

            using (var uow = ConnectionHelper.GetLocalUnitOfWork())
            {
                settings = uow.FindObject<Settings>(CriteriaOperator.Parse("SettingName == ?", settingName));
            }

            if (settings == null)
            {
                if (typeof(T) == typeof(string))
                {
                    return (T)(object)string.Empty;
                }

                if (settingName == EnSettingName.PrinterType || typeof(T).IsEnum)
                {
                    return (T)Enum.ToObject(typeof(T), 0);
                }

                return (T)Convert.ChangeType(0, typeof(T));
            }

            object val = settings.Value;

            if (settingName == EnSettingName.PrinterType || typeof(T).IsEnum)
            {
                // PrinterType and other enums (such as the SalaryScheme flags) are stored as the
                // enum's text, e.g. "DayRate, PercentBonus" or "3", so they have to be parsed back
                // into the enum rather than converted.
                return (T)Enum.Parse(typeof(T), val.ToString()!);
            }

            return (T)Convert.ChangeType(val, typeof(T));
        }
    }
}
