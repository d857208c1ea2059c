/*
 * Selects which DisplayAttribute property EnumHelper.GetEnumAttribute reads from an enum member.
 */
namespace TorsaRix.Enums
{
    public enum EnDisplayAttribute
    {
        Name,
        Description,
        ResourceType
    }
}
