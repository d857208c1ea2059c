// Stand-in for DevExpress Blazor's IGrid: the grid members the code calls.
namespace DevExpress.Blazor
{
    public interface IGrid
    {
        Task StartEditNewRowAsync();
        Task StartEditRowAsync(int visibleIndex, object? editModel);
        int GetFocusedRowIndex();

        /// <summary>
        /// The value of a field of the row shown at visibleIndex.
        /// </summary>
        object? GetRowValue(int visibleIndex, string fieldName);

        /// <summary>
        /// Asks to confirm, then raises DataItemDeleting with the row's data item.
        /// </summary>
        Task ShowRowDeleteConfirmation(int visibleIndex);
    }
}
