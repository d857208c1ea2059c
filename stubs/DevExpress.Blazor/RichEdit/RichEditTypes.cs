// Stand-in for DevExpress Blazor RichEdit's enums and ribbon interfaces: the members PGoodsSale uses.
namespace DevExpress.Blazor.RichEdit
{
    public enum DocumentFormat { OpenXml }
    public enum ViewType { PrintLayout }

    public interface IRibbonTab
    {
        string Text { get; }
    }

    /// <summary>
    /// The ribbon above the document; removing its tabs hides it.
    /// </summary>
    public interface IRibbon
    {
        IList<IRibbonTab> Tabs { get; }
    }

    internal sealed record RibbonTab(string Text) : IRibbonTab;

    internal sealed class Ribbon : IRibbon
    {
        public IList<IRibbonTab> Tabs { get; } = new List<IRibbonTab>
        {
            new RibbonTab("File"), new RibbonTab("Home"), new RibbonTab("Insert"), new RibbonTab("Page Layout"), new RibbonTab("View")
        };
    }
}
