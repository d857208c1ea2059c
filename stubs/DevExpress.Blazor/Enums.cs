// Stand-in for DevExpress Blazor's enums and mask constants: the members the pages use.
namespace DevExpress.Blazor
{
    public enum SizeMode { Medium, Large }
    public enum ButtonRenderStyle { Primary, Link, Danger }
    public enum ButtonRenderStyleMode { Contained }
    public enum MessageBoxThemeMode { Light, Flat, Rounded }
    public enum MessageBoxRenderStyle { Secondary, Outline }
    public enum DataEditorClearButtonDisplayMode { Auto, Never }
    public enum ListSearchMode { None, AutoSearch }
    public enum ListSearchFilterCondition { Contains }

    /// <summary>
    /// OnLostFocus passes the value on when the input loses focus, OnInput on every keystroke.
    /// </summary>
    public enum BindValueMode { OnLostFocus, OnInput }
    public enum GridEditMode { EditForm, EditCell }
    public enum GridSelectionMode { Single }
    public enum GridFilterMenuButtonDisplayMode { Always }
    public enum GridColumnResizeMode { NextColumn }
    public enum GridSummaryItemType { Sum }
    public enum GridElementType { DataRow }
    public enum ToastRenderStyle { Primary, Success }
    public enum ToastThemeMode { Universal }
    public enum VerticalEdge { Top, Bottom }
    public enum CaptionPosition { Horizontal, Vertical }
    public enum ItemPosition { Start }
    public enum MenuCollapseItemToIconMode { Sequentially }
    public enum Orientation { Horizontal }
    public enum MenuDisplayMode { Desktop }
    public enum ProgressBarType { Horizontal }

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
