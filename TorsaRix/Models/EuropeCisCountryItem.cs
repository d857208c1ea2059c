/*
 * Country entry with code, name, phone code and currency, plus two ready-made display strings.
 */
namespace TorsaRix.Models;

/// <summary>Европа и страны СНГ — справочник для выпадающих списков.</summary>
public sealed class EuropeCisCountryItem
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public string Phone { get; set; } = "";
    public string Currency { get; set; } = "";

    /// <summary>
    /// Joins the three fields with " · ", so Name "A", Phone "+1", Currency "X" gives "A · +1 · X".
    /// </summary>
    public string DisplayLine => $"{Name} · {Phone} · {Currency}";

    public string DisplayPhone => Name + " · " + Phone;
}
