/*
 * Names the grid toolbar actions, from adding rows to choosing columns.
 */
namespace TorsaRix.Enums
{
    public enum EnButtonGridType
    {
        Add,
        AddMany,
        Remove,
        Edit,
        XLS,
        Show,
        Message,
        Columns
    }
}
