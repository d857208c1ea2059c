// Stand-in for DevExpress Blazor's enums and mask constants: the members the pages use.
namespace DevExpress.Blazor
{
    public enum SizeMode { Small, Medium, Large }
    public enum ButtonRenderStyle { Primary, Secondary, Info, Link, Success, Warning, Danger, Dark, Light, None }
    public enum ButtonRenderStyleMode { Contained, Outline, Text }
    public enum MessageBoxThemeMode { Auto, Light, Dark, Flat, Rounded }
    public enum MessageBoxRenderStyle { Primary, Secondary, Info, Success, Warning, Danger, Outline }
    public enum DataEditorClearButtonDisplayMode { Auto, Never }
    public enum ListSearchMode { Default, None, AutoSearch }
    public enum ListSearchFilterCondition { StartsWith, Contains }

    /// <summary>
    /// OnLostFocus passes the value on when the input loses focus, OnInput on every keystroke.
    /// </summary>
    public enum BindValueMode { OnLostFocus, OnInput }
    public enum GridEditMode { EditForm, EditRow, EditCell }
    public enum GridSelectionMode { Single, Multiple }
    public enum GridFilterMenuButtonDisplayMode { Default, Never, Always }
    public enum GridColumnResizeMode { Disabled, NextColumn, ColumnsContainer }
    public enum GridSummaryItemType { Sum }
    public enum GridElementType { DataRow, DataCell, HeaderCell }
    public enum ToastRenderStyle { Primary, Info, Success, Warning, Danger }
    public enum ToastThemeMode { Dark, Light, Universal }
    public enum VerticalEdge { Top, Bottom }
    public enum CaptionPosition { Horizontal, Vertical }
    public enum ItemPosition { Start, Center, End }
    public enum MenuCollapseItemToIconMode { Never, Sequentially, All }
    public enum Orientation { Horizontal, Vertical }
    public enum MenuDisplayMode { Auto, Desktop, Mobile }
    public enum ProgressBarType { Horizontal, Vertical, Circular }

    /// <summary>
    /// Date masks as .NET format strings.
    /// </summary>
    public static class DateTimeMask
    {
        public const string ShortDate = "d";
    }

    /// <summary>
    /// Numeric masks as .NET format strings; a whole-number mask rounds the value to an integer.
    /// </summary>
    public static class NumericMask
    {
        public const string WholeNumber = "0";
    }
}
