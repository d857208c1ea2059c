/*
 * Weekday choices with Russian labels, led by All at 0; Monday is 1 as in System.DayOfWeek, but
 * Sunday is 7 here rather than 0, so casting between the two differs for Sunday.
 */
using System.ComponentModel.DataAnnotations;

namespace TorsaRix.Enums
{
    public enum EnDayOfWeek
    {
        [Display(Name = "Все")]
        All,
        [Display(Name = "Понедельник")]
        Monday,
        [Display(Name = "Вторник")]
        Tuesday,
        [Display(Name = "Среда")]
        Wednesday,
        [Display(Name = "Четверг")]
        Thursday,
        [Display(Name = "Пятница")]
        Friday,
        [Display(Name = "Суббота")]
        Saturday,
        [Display(Name = "Воскресенье")]
        Sunday
    }
}
