/*
 * Names the application settings, where each Display attribute carries metadata instead of a
 * label. Name says whether the setting is Local or Global, matching the member names of
 * EnSettingType, and ResourceType gives the type of the setting's value.
 * EnumHelper.GetEnumAttribute reads these through EnDisplayAttribute.Name and
 * EnDisplayAttribute.ResourceType, and ISettings uses the members as keys.
 */
using System.ComponentModel.DataAnnotations;

namespace TorsaRix.Enums
{
    public enum EnSettingName
    {
        [Display(Name = "Local", ResourceType = typeof(int))]
        BarNameOid,
        [Display(Name = "Global", ResourceType = typeof(bool))]
        CashBackPercent = 4,
        [Display(Name = "Local", ResourceType = typeof(string))]
        Printer = 6,
        [Display(Name = "Local", ResourceType = typeof(bool))]
        IsUSBPrinter = 10,
        [Display(Name = "Global", ResourceType = typeof(int))]
        CoffeePortion = 12,
        [Display(Name = "Local", ResourceType = typeof(int))]
        PrintSpaceCount = 16,
        [Display(Name = "Global", ResourceType = typeof(bool))]
        IsHappyHoursEnabled = 17,
        [Display(Name = "Global", ResourceType = typeof(string))]
        KeyTG = 19,
        [Display(Name = "Global", ResourceType = typeof(EnSalaryScheme))]
        SalaryScheme = 20,
        [Display(Name = "Local", ResourceType = typeof(bool))]
        IsSyropRequired = 21,
        [Display(Name = "Local", ResourceType = typeof(bool))]
        IsSugarRequired = 22,
        [Display(Name = "Global", ResourceType = typeof(bool))]
        CoffeePenaltyAmount = 24,
        [Display(Name = "Global", ResourceType = typeof(int))]
        CoffeeComponentOid = 26,
        [Display(Name = "Global", ResourceType = typeof(int))]
        BartenderThresholdAmount = 27,
        [Display(Name = "Global", ResourceType = typeof(bool))]
        IsUseAudioAudit = 28,
        [Display(Name = "Local", ResourceType = typeof(bool))]
        bPrintServingMode = 29,
        [Display(Name = "Local", ResourceType = typeof(bool))]
        bUsbCashdrawer = 30,
        [Display(Name = "Local", ResourceType = typeof(int))]
        iPrintKitchenPageNum = 31,
        [Display(Name = "Local", ResourceType = typeof(string))]
        CashdrawerListenPort = 32,
        [Display(Name = "Local", ResourceType = typeof(string))]
        PrinterType = 33
    }
}
