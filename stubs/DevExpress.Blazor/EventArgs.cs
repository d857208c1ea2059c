// Stand-in for DevExpress Blazor's event-argument, context and info types the pages use.
namespace DevExpress.Blazor
{
    /// <summary>
    /// The context of popup templates: the popup being rendered.
    /// </summary>
    public interface IPopupElementInfo
    {
    }

    public class PopupClosedEventArgs : EventArgs
    {
    }

    public class PopupShownEventArgs : EventArgs
    {
    }

    public class MenuItemClickEventArgs : EventArgs
    {
    }

    public class GridCustomizeEditModelEventArgs : EventArgs
    {
        public bool IsNew { get; init; }
        public object? DataItem { get; init; }
        public object? EditModel { get; set; }
    }

    public class GridCustomizeElementEventArgs : EventArgs
    {
        public required IGrid Grid { get; init; }
        public GridElementType ElementType { get; init; }
        public int VisibleIndex { get; init; }
        public string? CssClass { get; set; }
    }

    public class GridDataItemDeletingEventArgs : EventArgs
    {
        public object? DataItem { get; init; }
    }

    /// <summary>
    /// The context of a command column's CellDisplayTemplate.
    /// </summary>
    public class GridCommandColumnCellDisplayTemplateContext
    {
        public int VisibleIndex { get; init; }
    }
}
