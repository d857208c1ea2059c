/*
 * Measurement units; the explicit values give g 0, l 1, pcs 2, kg 3 and ml 4, which is also the
 * order GetListUnit returns.
 */
using System.ComponentModel.DataAnnotations;

namespace TorsaRix.Enums
{
    public enum EnUnit
    {
        [Display(Name = "г.")]
        g,
        [Display(Name = "кг.")]
        kg = 3,
        [Display(Name = "мл.")]
        ml,
        [Display(Name = "л.")]
        l = 1,
        [Display(Name = "шт.")]
        pcs = 2
    }
}
