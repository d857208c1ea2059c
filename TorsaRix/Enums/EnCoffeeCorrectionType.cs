/*
 * Direction of a coffee stock correction, surplus or shortage, with Russian labels.
 */
using System.ComponentModel.DataAnnotations;

namespace TorsaRix.Enums
{
    public enum EnCoffeeCorrectionType
    {
        [Display(Name = "Излишек")]
        Surplus,
        [Display(Name = "Недостача")]
        Shortage
    }
}
