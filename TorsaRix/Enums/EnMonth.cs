/*
 * Months with Russian labels, numbered 1 to 12 so that a value matches DateTime.Month when cast.
 */
using System.ComponentModel.DataAnnotations;

namespace TorsaRix.Enums
{
    public enum EnMonth
    {
        [Display(Name = "Январь")]
        January = 1,
        [Display(Name = "Февраль")]
        February,
        [Display(Name = "Март")]
        March,
        [Display(Name = "Апрель")]
        April,
        [Display(Name = "Май")]
        May,
        [Display(Name = "Июнь")]
        June,
        [Display(Name = "Июль")]
        July,
        [Display(Name = "Август")]
        August,
        [Display(Name = "Сентябрь")]
        September,
        [Display(Name = "Октябрь")]
        October,
        [Display(Name = "Ноябрь")]
        November,
        [Display(Name = "Декабрь")]
        December
    }
}
