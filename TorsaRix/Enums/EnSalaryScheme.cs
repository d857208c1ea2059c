/*
 * Salary components as bit flags, so one scheme can combine several; for example, DayRate |
 * PercentBonus is 3.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TorsaRix.Enums
{
    [Flags]
    public enum EnSalaryScheme
    {
        [Display(Name = "Ставка")]
        DayRate = 1,
        [Display(Name = "% выторга")]
        PercentBonus = 2,
        [Display(Name = "Лояльность")]
        ExperienceBonus = 4
    }
}
