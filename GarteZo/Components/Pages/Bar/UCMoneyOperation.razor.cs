/*
 * Records a cash operation for the current bar point: its type, counterparty, sum and note. On
 * initialization it builds the list of offered types and opens a local XPO unit of work. It then
 * starts a new BaseOperation, or loads the one held in CommonAppHelper for editing, and fills the
 * combo texts from it. Choosing a type reloads the counterparty list with active suppliers,
 * expenses or staff from the operation's own session. Saving checks the texts and sum, links the
 * picked catalog object, commits, queues a money export and raises OnSaved; the render tree is
 * built by hand and reads the shared fields on every render.
 */
using System.Linq.Expressions;
using TorsaRix.Enums;
using TorsaRix.Helpers;
using GarteZo.Helpers;
using TorsaRix.Models;
using TorsaRix.XPO;
using DevExpress.Blazor;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarteZo.Localization;

namespace GarteZo.Components.Pages.Bar;

/// <summary>
/// The component owns up to two units of work and releases both in Dispose, which Blazor calls when
/// the component is removed.
/// </summary>
public class UCMoneyOperation : ComponentBase, IDisposable
{
    [Inject]
    private IStringLocalizer<Strings> L { get; set; } = null!;
    [Inject]
    private IDialogService dialogService { get; set; } = null!;

    [Parameter]
    public EventCallback OnSaved { get; set; }

    /// <summary>
    /// Shared by the spin editor's MaxValue and the save check; with the zero check, accepted sums
    /// run from just above 0 up to 500000 inclusive.
    /// </summary>
    private const int MaxValue = 500000;

    private EnWrapper? selectedTypeOperation { get; set; }
    /// <summary>
    /// Set only by the counterparty combo's ValueChanged and reset to null on every type change, so
    /// an operation opened for editing can be saved only after a counterparty is picked again.
    /// </summary>
    private BaseCatalog? selectedContractor { get; set; }

    /// <summary>
    /// Opened on every initialization; new operations and their bar list live in this session.
    /// </summary>
    private UnitOfWork? uowL;
    /// <summary>
    /// Opened only in edit mode, where it owns the loaded operation; disposed after a successful
    /// save and again in Dispose, both through null-conditional calls.
    /// </summary>
    private UnitOfWork uow;
    /// <summary>
    /// Text shown in the type combo; CreateOperation refuses to save while it is null or empty.
    /// </summary>
    private string? tmpTextTypeOperation;
    /// <summary>
    /// Text shown in the counterparty combo; it is cleared whenever the type text changes and must
    /// be non-empty to save.
    /// </summary>
    private string? tmpTextContractor;

    private void ContractorValueChanged(BaseCatalog contractor)
    {
        selectedContractor = contractor;
    }

    private void ContractorTextChanged(string text)
    {
        tmpTextContractor = text;
    }

    /// <summary>
    /// The operation every editor binds to; its Session decides where the counterparty catalogs are
    /// loaded and which unit of work is committed on save.
    /// </summary>
    private BaseOperation selectedBaseOperation;
    /// <summary>
    /// Active BarName rows, used only as data for the disabled point combo.
    /// </summary>
    private XPCollection<BarName> xpcBarName;

    /// <summary>
    /// Types offered in the operation combo, filled once in OnInitialized.
    /// </summary>
    private List<EnWrapper> listTypeOperation;
    /// <summary>
    /// Caption of the counterparty item; it follows the chosen type so the label names suppliers,
    /// expenses or staff.
    /// </summary>
    private string kontragentName = string.Empty;

    public void Dispose()
    {
        uowL?.Dispose();
        uow?.Dispose();
    }

    /// <summary>
    /// Order matters here: uowL must exist before CreateNew uses it, and selectedBaseOperation must
    /// be set before OnShownNewOperationForm reads its Oid.
    /// </summary>
    protected override void OnInitialized()
    {
        // Staff is the default caption, since every type other than goods payment and expenses
        // loads staff.
        kontragentName = L["MoneyOp_KontrStaff"].Value ?? string.Empty;
        base.OnInitialized();
        listTypeOperation = EnumHelper.GetListMoneyOperation();
        // These five types cannot be picked here; an edited operation that already has one of them
        // still gets its texts, because OnShownNewOperationForm lists them.
        listTypeOperation.RemoveAll(x => (EnTypeOperation)x.Type == EnTypeOperation.SalaryMoneyLoss);
        listTypeOperation.RemoveAll(x => (EnTypeOperation)x.Type == EnTypeOperation.MoneyInputMorning);
        listTypeOperation.RemoveAll(x => (EnTypeOperation)x.Type == EnTypeOperation.SalaryBonus);
        listTypeOperation.RemoveAll(x => (EnTypeOperation)x.Type == EnTypeOperation.SalaryPenalty);
        listTypeOperation.RemoveAll(x => (EnTypeOperation)x.Type == EnTypeOperation.MoneyGoodsPlus);

        uowL = ConnectionHelper.GetLocalUnitOfWork();

        // CommonAppHelper.OpenMode chooses the path; any mode other than Add goes to EditCurrent.
        if (CommonAppHelper.OpenMode == EnOpenMode.Add)
            CreateNew();
        else EditCurrent();

        OnShownNewOperationForm();
    }

    /// <summary>
    /// Starts a blank operation in uowL, dated now and bound to the current bar point, with an
    /// empty counterparty list until a type is chosen.
    /// </summary>
    public void CreateNew()
    {
        xpcBarName = new XPCollection<BarName>(uowL, CriteriaOperator.Parse("IsActive = 1"));
        selectedBaseOperation = new BaseOperation(uowL)
        {
            Date = DateTime.Now,
            BarName = CommonAppHelper.GetCurrentBarName(uowL!)
        };
        listContractor.Clear();
        // Asks for a re-render, so a call made outside the render cycle shows the reset form.
        StateHasChanged();

    }

    private void EditCurrent()
    {
        // With no operation to edit, the form opens for a new operation instead.
        if (CommonAppHelper.MoneyBaseOperation == null)
        {
            CreateNew();
            return;
        }

        // The edited object is loaded by key into this fresh unit of work, so its Session is uow
        // and the later catalog queries and commit go through it.
        uow = ConnectionHelper.GetLocalUnitOfWork();
        xpcBarName = new XPCollection<BarName>(uow, CriteriaOperator.Parse("IsActive = 1"));
        selectedBaseOperation = uow.GetObjectByKey<BaseOperation>(CommonAppHelper.MoneyBaseOperation.Oid);
    }

    /// <summary>
    /// Fills the combo texts from the loaded operation, so an edited record shows its type and
    /// counterparty names without a picked value.
    /// </summary>
    private void OnShownNewOperationForm()
    {
        tmpTextTypeOperation = null;
        tmpTextContractor = null;

        // An Oid of -1 marks an operation not yet stored, so both texts stay null and saving stays
        // blocked until the user picks them.
        if (selectedBaseOperation.Oid == -1)
            return;

        tmpTextTypeOperation = EnumHelper.GetEnumAttribute(selectedBaseOperation.TypeOperation,
            typeof(EnTypeOperation));

        // The type decides which link supplies the name; for example, a MoneyExpenses operation
        // takes its text from Expenses.Name, while any unlisted type gets an empty text.
        switch (selectedBaseOperation.TypeOperation)
        {
            case EnTypeOperation.GoodsPayment:
                tmpTextContractor = selectedBaseOperation.Supplier?.Name;
                break;
            case EnTypeOperation.MoneyExpenses:
                tmpTextContractor = selectedBaseOperation.Expenses?.Name;
                break;
            case EnTypeOperation.SalaryAdvance:
            case EnTypeOperation.Salary:
            case EnTypeOperation.SalaryAdvanceBank:
            case EnTypeOperation.SalaryMoneyLoss:
            case EnTypeOperation.SalaryPenalty:
            case EnTypeOperation.MoneyOutput:
            case EnTypeOperation.MoneyInput:
            case EnTypeOperation.MoneyInputMorning:
            case EnTypeOperation.MoneyGoodsPlus:
            case EnTypeOperation.SalaryBonus:
                tmpTextContractor = selectedBaseOperation.Staff?.Name;
                break;
            default:
                tmpTextContractor = string.Empty;
                break;
        }
    }

    /// <summary>
    /// Editing the type text also wipes the counterparty text, so a counterparty has to be chosen
    /// again before saving.
    /// </summary>
    private void TypeOperationTextChanged(string text)
    {
        tmpTextTypeOperation = text;
        tmpTextContractor = null;
    }

    /// <summary>
    /// A null value, as when the combo is cleared, changes nothing.
    /// </summary>
    private void TypeOperationValueChanged(EnWrapper typeOperation)
    {
        if (typeOperation == null)
            return;

        enableContractor = true;

        selectedTypeOperation = typeOperation;
        // The type is written straight into the operation, so it is already set when
        // CreateOperation commits.
        selectedBaseOperation.TypeOperation = (EnTypeOperation)typeOperation.Type;
        // The previous list and pick are dropped so a supplier cannot stay selectable, or
        // selected, after the type switches to staff or expenses.
        listContractor.Clear();
        selectedContractor = null;

        // Goods payments list suppliers, money expenses list expense items, and every other type
        // lists staff.
        if ((EnTypeOperation)typeOperation.Type == EnTypeOperation.GoodsPayment)
        {
            kontragentName = L["MoneyOp_KontrSupplier"].Value ?? string.Empty;
            // Loaded in the operation's own session, so the picked object and the operation share
            // one session.
            var suppliers = new XPCollection<Supplier>(selectedBaseOperation.Session, CriteriaOperator.Parse("IsActive == true"));
            // Sorted by name before being copied into the combo's list.
            foreach (var supplier in suppliers.OrderBy(x => x.Name))
                listContractor.Add(supplier);
        }
        else if ((EnTypeOperation)typeOperation.Type == EnTypeOperation.MoneyExpenses)
        {
            kontragentName = L["MoneyOp_KontrExpense"].Value ?? string.Empty;
            var expenses = new XPCollection<Expenses>(selectedBaseOperation.Session, CriteriaOperator.Parse("IsActive == true"));
            foreach (var expense in expenses.OrderBy(x => x.Name))
                listContractor.Add(expense);
        }
        else
        {
            kontragentName = L["MoneyOp_KontrStaff"].Value ?? string.Empty;
            var staffs = new XPCollection<Staff>(selectedBaseOperation.Session, CriteriaOperator.Parse("IsActive == true"));
            foreach (var staff in staffs.OrderBy(x => x.Name))
                listContractor.Add(staff);
        }
    }

    /// <summary>
    /// Each failed check returns without any message, so the form simply stays as it is.
    /// </summary>
    private async Task CreateOperation()
    {
        if (string.IsNullOrEmpty(tmpTextContractor) || selectedContractor == null)
            return;
        // For example, a sum of 500001 or 0 returns here, while 500000 passes.
        if (string.IsNullOrEmpty(tmpTextTypeOperation) ||
            string.IsNullOrEmpty(tmpTextContractor) ||
            selectedBaseOperation.Sum == 0M ||
            selectedBaseOperation.Sum > MaxValue)
            return;

        // Exact type comparison, not "is": a subclass of Staff, Expenses or Supplier matches no
        // branch and the operation is saved with no counterparty link. A link of another kind,
        // kept from before an edit changed the type, is cleared first.
        selectedBaseOperation.Staff = null;
        selectedBaseOperation.Expenses = null;
        selectedBaseOperation.Supplier = null;
        // The link is looked up by Oid in the picked object's own session, which
        // TypeOperationValueChanged made the operation's session.
        if (selectedContractor.GetType() == typeof(Staff))
            selectedBaseOperation.Staff = selectedContractor.Session.GetObjectByKey<Staff>(selectedContractor.Oid);
        else if (selectedContractor.GetType() == typeof(Expenses))
            selectedBaseOperation.Expenses = selectedContractor.Session.GetObjectByKey<Expenses>(selectedContractor.Oid);
        else if (selectedContractor.GetType() == typeof(Supplier))
            selectedBaseOperation.Supplier = selectedContractor.Session.GetObjectByKey<Supplier>(selectedContractor.Oid);

        // Persisting locally comes first so the queued export can pick the row up; a failed commit
        // is shown and the form stays open, with no export and no OnSaved.
        try { (selectedBaseOperation.Session as UnitOfWork)?.CommitChanges(); } catch (Exception ex) { await CommonAppHelper.MessageBoxInfo(dialogService, ex.Message); return; } // буде експортовано через ExportHelper.ExportMoney()
        // Tagged "ExportMoneyAfterCreate"; the export is queued after the commit and is not
        // awaited here.
        NetworkOutboxHelper.TryEnqueueExport(() => ExportHelper.ExportMoney(), "ExportMoneyAfterCreate");
        // Null for new operations, so in add mode only edits of an existing record release their
        // unit of work at this point.
        uow?.Dispose();

        // Lets the parent react to the saved operation; it is reached only after a successful
        // commit.
        await OnSaved.InvokeAsync();
    }

    /// <summary>
    /// Each field is a DxFormLayoutItem whose ChildContent draws one editor. The sequence numbers
    /// are fixed constants that Blazor's diffing relies on, so they must stay unique and unchanged
    /// between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxFormLayout>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(layout =>
        {
            layout.OpenComponent<DxFormLayoutItem>(2);
            layout.AddComponentParameter(3, "Caption", L["Common_Point"].Value);
            layout.AddComponentParameter(4, "ColSpanMd", 6);
            layout.AddComponentParameter(5, "ChildContent", (RenderFragment<object>)(context => item =>
            {
                item.OpenComponent<DxComboBox<BarName, BarName>>(6);
                item.AddComponentParameter(7, "Data", xpcBarName);
                item.AddComponentParameter(8, "TextFieldName", "NameWithOid");
                // Point and date are shown read-only; their change callbacks are wired but the
                // disabled editors do not raise them.
                item.AddComponentParameter(9, "Enabled", false);
                item.AddComponentParameter(10, "style", "font-size: 1.4rem;");
                // Value, ValueChanged and ValueExpression together form a two-way binding to the
                // operation's BarName.
                item.AddComponentParameter(11, "Value", selectedBaseOperation.BarName);
                item.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<BarName>(this, value => selectedBaseOperation.BarName = value));
                item.AddComponentParameter(13, "ValueExpression", (Expression<Func<BarName>>)(() => selectedBaseOperation.BarName));
                item.CloseComponent();
            }));
            layout.CloseComponent();

            layout.OpenComponent<DxFormLayoutItem>(15);
            layout.AddComponentParameter(16, "Caption", L["Common_Date"].Value);
            layout.AddComponentParameter(17, "ColSpanMd", 6);
            layout.AddComponentParameter(18, "ChildContent", (RenderFragment<object>)(context => item =>
            {
                item.OpenComponent<DxDateEdit<DateTime>>(19);
                item.AddComponentParameter(20, "Mask", DateTimeMask.ShortDate);
                item.AddComponentParameter(21, "Enabled", false);
                item.AddComponentParameter(22, "style", "font-size: 1.4rem;");
                item.AddComponentParameter(23, "Date", selectedBaseOperation.Date);
                item.AddComponentParameter(24, "DateChanged", EventCallback.Factory.Create<DateTime>(this, value => selectedBaseOperation.Date = value));
                item.AddComponentParameter(25, "DateExpression", (Expression<Func<DateTime>>)(() => selectedBaseOperation.Date));
                item.CloseComponent();
            }));
            layout.CloseComponent();

            layout.OpenComponent<DxFormLayoutItem>(27);
            layout.AddComponentParameter(28, "Caption", L["Common_Operation"].Value);
            layout.AddComponentParameter(29, "ColSpanMd", 12);
            layout.AddComponentParameter(30, "BeginRow", true);
            layout.AddComponentParameter(31, "ChildContent", (RenderFragment<object>)(context => item =>
            {
                item.OpenComponent<DxComboBox<EnWrapper, EnWrapper>>(32);
                item.AddComponentParameter(33, "Data", listTypeOperation);
                item.AddComponentParameter(34, "TextFieldName", "Name");
                // Only Text is bound, with no Value, so the combo shows whatever text
                // OnShownNewOperationForm or the user supplied.
                item.AddComponentParameter(35, "Text", tmpTextTypeOperation);
                item.AddComponentParameter(36, "ValueChanged", EventCallback.Factory.Create<EnWrapper>(this, typeOperation => TypeOperationValueChanged(typeOperation)));
                item.AddComponentParameter(37, "TextChanged", EventCallback.Factory.Create<string>(this, text => TypeOperationTextChanged(text)));
                item.AddComponentParameter(38, "style", "font-size: 1.4rem;");
                item.CloseComponent();
            }));
            layout.CloseComponent();

            layout.OpenComponent<DxFormLayoutItem>(40);
            // The caption is read on each render, so it switches as soon as
            // TypeOperationValueChanged sets a new name.
            layout.AddComponentParameter(41, "Caption", kontragentName);
            layout.AddComponentParameter(42, "ColSpanMd", 12);
            layout.AddComponentParameter(43, "BeginRow", true);
            layout.AddComponentParameter(44, "ChildContent", (RenderFragment<object>)(context => item =>
            {
                item.OpenComponent<DxComboBox<BaseCatalog, BaseCatalog>>(45);
                // The same list instance is cleared and refilled in place on each type change.
                item.AddComponentParameter(46, "Data", listContractor);
                item.AddComponentParameter(47, "TextFieldName", "Name");
                // Nothing here sets this flag to false.
                item.AddComponentParameter(48, "Enabled", enableContractor);
                item.AddComponentParameter(49, "Text", tmpTextContractor);
                item.AddComponentParameter(50, "ValueChanged", EventCallback.Factory.Create<BaseCatalog>(this, contractor => ContractorValueChanged(contractor)));
                item.AddComponentParameter(51, "TextChanged", EventCallback.Factory.Create<string>(this, text => ContractorTextChanged(text)));
                item.AddComponentParameter(52, "style", "font-size: 1.4rem;");
                item.CloseComponent();
            }));
            layout.CloseComponent();

            layout.OpenComponent<DxFormLayoutItem>(54);
            layout.AddComponentParameter(55, "Caption", L["Common_Sum"].Value);
            layout.AddComponentParameter(56, "ColSpanMd", 6);
            layout.AddComponentParameter(57, "BeginRow", true);
            layout.AddComponentParameter(58, "ChildContent", (RenderFragment<object>)(context => item =>
            {
                item.OpenComponent<DxSpinEdit<decimal>>(59);
                // Whole numbers only, between 0 and MaxValue; the save check still rejects 0.
                item.AddComponentParameter(60, "Mask", NumericMask.WholeNumber);
                item.AddComponentParameter(61, "MinValue", 0M);
                item.AddComponentParameter(62, "MaxValue", (decimal)MaxValue);
                item.AddComponentParameter(63, "ShowValidationIcon", true);
                item.AddComponentParameter(64, "style", "font-size: 1.4rem;");
                item.AddComponentParameter(65, "Value", selectedBaseOperation.Sum);
                item.AddComponentParameter(66, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => selectedBaseOperation.Sum = value));
                item.AddComponentParameter(67, "ValueExpression", (Expression<Func<decimal>>)(() => selectedBaseOperation.Sum));
                item.CloseComponent();
            }));
            layout.CloseComponent();

            layout.OpenComponent<DxFormLayoutItem>(69);
            layout.AddComponentParameter(70, "Caption", L["Common_NoteShort"].Value);
            layout.AddComponentParameter(71, "ColSpanMd", 12);
            layout.AddComponentParameter(72, "BeginRow", true);
            layout.AddComponentParameter(73, "ChildContent", (RenderFragment<object>)(context => item =>
            {
                item.OpenComponent<DxTextBox>(74);
                item.AddComponentParameter(75, "style", "font-size: 1.4rem;");
                item.AddComponentParameter(76, "Text", selectedBaseOperation.Note);
                item.AddComponentParameter(77, "TextChanged", EventCallback.Factory.Create<string>(this, value => selectedBaseOperation.Note = value));
                item.AddComponentParameter(78, "TextExpression", (Expression<Func<string>>)(() => selectedBaseOperation.Note));
                item.CloseComponent();
            }));
            layout.CloseComponent();

            layout.OpenComponent<DxFormLayoutItem>(80);
            layout.AddComponentParameter(81, "ColSpanMd", 12);
            layout.AddComponentParameter(82, "BeginRow", true);
            layout.AddComponentParameter(83, "ChildContent", (RenderFragment<object>)(context => item =>
            {
                item.OpenComponent<DxButton>(84);
                item.AddComponentParameter(85, "IconCssClass", "ph-duotone ph-floppy-disk help-icon-lg");
                // The Task from CreateOperation is returned through the EventCallback, so Blazor
                // awaits the save and re-renders after it.
                item.AddComponentParameter(86, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => CreateOperation()));
                item.AddComponentParameter(87, "CssClass", "btn-sale-secondary btn-main-height");
                item.AddComponentParameter(88, "Text", L["Settings_Save"].Value);
                item.CloseComponent();
            }));
            layout.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Created at declaration, so CreateNew and TypeOperationValueChanged can clear it before any
    /// type is chosen.
    /// </summary>
    private List<BaseCatalog> listContractor = new();
    private bool enableContractor = true;
}
