// Stand-in for DevExpress Blazor's DxWindow: a popup that floats over the page without a backdrop.
namespace DevExpress.Blazor
{
    public class DxWindow : DxPopup
    {
        protected override bool Modal => false;
    }
}
