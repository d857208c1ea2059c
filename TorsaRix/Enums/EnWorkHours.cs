/*
 * Shift lengths whose numeric values are the hours: 6 for a half shift and 13 for a full one.
 */
using System.ComponentModel.DataAnnotations;

namespace TorsaRix.Enums
{
    public enum EnWorkHours
    {
        [Display(Name = "Полсмены")]
        A6 = 6,
        [Display(Name = "Полная смена")]
        A13 = 13
    }
}
