/*
 * Distinguishes adding a new item from editing an existing one.
 */
namespace TorsaRix.Enums
{
    public enum EnOpenMode
    {
        Add,
        Edit
    }
}
