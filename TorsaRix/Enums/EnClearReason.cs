/*
 * Reasons for clearing stock, each with a Russian display label read through DisplayAttribute;
 * None is first and shows as a dash.
 */
using System.ComponentModel.DataAnnotations;

namespace TorsaRix.Enums
{
    public enum EnClearReason
    {
        [Display(Name = "—")]
        None,
        [Display(Name = "Просрочка")]
        Expired,
        [Display(Name = "Бой")]
        Broken,
        [Display(Name = "Кража")]
        Theft,
        [Display(Name = "Порча")]
        Damage,
        [Display(Name = "Прочее")]
        Other
    }
}
