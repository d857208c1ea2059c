// Stand-in for DevExpress Blazor's grid columns, summary item and spin-edit settings: each
// registers itself with the grid (or column) around it and renders nothing itself.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor
{
    public abstract class DxGridColumn : ComponentBase, IDisposable
    {
        [CascadingParameter] internal DxGrid? Grid { get; set; }
        [Parameter] public string? Caption { get; set; }
        [Parameter] public string? Width { get; set; }
        [Parameter] public bool Visible { get; set; } = true;

        protected override void OnInitialized() => Grid?.AddColumn(this);

        public void Dispose() => Grid?.RemoveColumn(this);
    }

    public class DxGridDataColumn : DxGridColumn
    {
        [Parameter] public string? FieldName { get; set; }
        [Parameter] public bool ReadOnly { get; set; }
        [Parameter] public RenderFragment? EditSettings { get; set; }

        internal DxSpinEditSettings? SpinEditSettings { get; set; }

        /// <summary>
        /// Renders the edit settings so they can register with this column.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (EditSettings == null)
                return;
            builder.OpenComponent<CascadingValue<DxGridDataColumn>>(0);
            builder.AddComponentParameter(1, "Value", this);
            builder.AddComponentParameter(2, "IsFixed", true);
            builder.AddComponentParameter(3, "ChildContent", EditSettings);
            builder.CloseComponent();
        }
    }

    public class DxGridCommandColumn : DxGridColumn
    {
        [Parameter] public bool NewButtonVisible { get; set; } = true;
        [Parameter] public RenderFragment<GridCommandColumnCellDisplayTemplateContext>? CellDisplayTemplate { get; set; }
    }

    public class DxGridSummaryItem : ComponentBase, IDisposable
    {
        [CascadingParameter] internal DxGrid? Grid { get; set; }
        [Parameter] public GridSummaryItemType SummaryType { get; set; }
        [Parameter] public string? FieldName { get; set; }
        [Parameter] public string? FooterColumnName { get; set; }

        protected override void OnInitialized() => Grid?.AddSummary(this);

        public void Dispose() => Grid?.RemoveSummary(this);
    }

    /// <summary>
    /// Limits for a numeric cell editor.
    /// </summary>
    public class DxSpinEditSettings : ComponentBase
    {
        [CascadingParameter] internal DxGridDataColumn? Column { get; set; }
        [Parameter] public object? MinValue { get; set; }
        [Parameter] public object? MaxValue { get; set; }
        [Parameter] public bool ShowSpinButtons { get; set; } = true;
        [Parameter] public bool AllowMouseWheel { get; set; } = true;
        [Parameter] public bool AllowUpDownArrowKeys { get; set; } = true;
        [Parameter] public DataEditorClearButtonDisplayMode ClearButtonDisplayMode { get; set; }

        protected override void OnInitialized()
        {
            if (Column != null)
                Column.SpinEditSettings = this;
        }
    }
}
