/*
 * Core record for money and goods operations, with its audio and image attachments and a flat DTO.
 * Each BaseOperation belongs to a bar and may point to a client, supplier, staff member or expense
 * item. It may also point to a main operation, and then it appears among that operation's
 * children. Sale lines, cashback, component pluses and minuses, images and audio are aggregated,
 * so they are deleted with the operation. Contractor and TypeOperationString turn the type and
 * references into display text, and CreateMoneyOperationDTO uses them to build one bar's money
 * list for today.
 */
using TorsaRix.Enums;
using TorsaRix.Helpers;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace TorsaRix.XPO;

[DeferredDeletion(false)]
public class BaseOperation : XPObject {
    public BaseOperation() { }
    public BaseOperation(Session session) : base(session) { }

    DateTime _Date;
    public DateTime Date {
        get => _Date;
        set => SetPropertyValue(nameof(Date), ref _Date, value);
    }

    EnTypeOperation _TypeOperation;
    public EnTypeOperation TypeOperation {
        get => _TypeOperation;
        set => SetPropertyValue(nameof(TypeOperation), ref _TypeOperation, value);
    }

    BarName _BarName;
    [Association("BarName-BaseOperation")]
    public BarName BarName {
        get => _BarName;
        set => SetPropertyValue(nameof(BarName), ref _BarName, value);
    }

    /// <summary>
    /// Plain reference with no association, so a client keeps no collection of its operations.
    /// </summary>
    Clients _Clients;
    public Clients Clients {
        get => _Clients;
        set => SetPropertyValue(nameof(Clients), ref _Clients, value);
    }

    Supplier _Supplier;
    [Association("Supplier-BaseOperation")]
    public Supplier Supplier {
        get => _Supplier;
        set => SetPropertyValue(nameof(Supplier), ref _Supplier, value);
    }

    Staff _Staff;
    [Association("Staff-BaseOperation")]
    public Staff Staff {
        get => _Staff;
        set => SetPropertyValue(nameof(Staff), ref _Staff, value);
    }

    Expenses _Expenses;
    [Association("Expenses-BaseOperation")]
    public Expenses Expenses {
        get => _Expenses;
        set => SetPropertyValue(nameof(Expenses), ref _Expenses, value);
    }

    
    EnClearReason _ClearReason;
    public EnClearReason ClearReason {
        get => _ClearReason;
        set => SetPropertyValue(nameof(ClearReason), ref _ClearReason, value);
    }

    bool _IsCard;
    public bool IsCard {
        get => _IsCard;
        set => SetPropertyValue(nameof(IsCard), ref _IsCard, value);
    }

    bool _IsCashBack;
    public bool IsCashBack {
        get => _IsCashBack;
        set => SetPropertyValue(nameof(IsCashBack), ref _IsCashBack, value);
    }

    decimal _Sum;
    /// <summary>
    /// Stored as decimal(18, 2): up to 16 whole digits and two after the point.
    /// </summary>
    [DbType("decimal(18, 2)")]
    public decimal Sum {
        get => _Sum;
        set => SetPropertyValue(nameof(Sum), ref _Sum, value);
    }

    /// <summary>
    /// Self-reference: setting it adds this operation to the main operation's XPCChildOperations.
    /// That collection is not aggregated, so children are not deleted with the main operation.
    /// </summary>
    BaseOperation _MainOperation;
    [Association("MainOperation-ChildOperations")]
    public BaseOperation MainOperation {
        get => _MainOperation;
        set => SetPropertyValue(nameof(MainOperation), ref _MainOperation, value);
    }

    string _Note;
    [Size(150)]
    public string Note {
        get => _Note;
        set => SetPropertyValue(nameof(Note), ref _Note, value);
    }

    Guid _LocalGuid;
    public Guid LocalGuid {
        get => _LocalGuid;
        set => SetPropertyValue(nameof(LocalGuid), ref _LocalGuid, value);
    }

    /// <summary>
    /// Runs only for newly created objects. In a session that is not global the operation gets a
    /// fresh GUID. Under a global connection the field is left as is, and loaded objects keep their
    /// stored value.
    /// </summary>
    public override void AfterConstruction() {
        base.AfterConstruction();
        if(!ConnectionHelper.IsGlobalConnection(Session)) {
            _LocalGuid = Guid.NewGuid();
        }
    }
    

    /// <summary>
    /// Picks the counterpart by operation type. Goods payment and delivery give the supplier name,
    /// and money expenses give the expense name. The salary, advance, penalty, money-loss, money
    /// input and money output types listed give the staff name. Goods clearing gives the clear
    /// reason's display name unless the reason is None. Any other type gives empty text, while a
    /// null reference gives null.
    /// </summary>
    [NonPersistent]
    public string Contractor {
        get {
            // A transfer linked to a main operation runs from the main operation's bar to this
            // one, e.g. "Bar A → Bar B". Without a link it uses the trimmed Note, or "Bar B → …"
            // when the note is blank. A missing bar name concatenates as empty text, giving " →
            // Bar B".
            return TypeOperation switch {
                EnTypeOperation.GoodsPayment => Supplier?.Name,
                EnTypeOperation.GoodsDelivery => Supplier?.Name,
                EnTypeOperation.GoodsTransfer when MainOperation is not null => MainOperation.BarName?.Name + " → " + this.BarName?.Name,
                EnTypeOperation.GoodsTransfer when MainOperation is null => string.IsNullOrWhiteSpace(Note) ? BarName?.Name + " → …" : Note.Trim(),
                EnTypeOperation.MoneyExpenses => Expenses?.Name,
                EnTypeOperation.GoodsClear => ClearReason != EnClearReason.None ? EnumHelper.GetEnumAttribute(ClearReason, typeof(EnClearReason), EnDisplayAttribute.Name) : string.Empty,
                EnTypeOperation.Salary => Staff?.Name,
                EnTypeOperation.SalaryMoneyLoss => Staff?.Name,
                EnTypeOperation.SalaryAdvance => Staff?.Name,
                EnTypeOperation.SalaryPenalty => Staff?.Name,
                EnTypeOperation.SalaryAdvanceBank => Staff?.Name,
                EnTypeOperation.MoneyInput => Staff?.Name,
                EnTypeOperation.MoneyOutput => Staff?.Name,
                EnTypeOperation.MoneyInputMorning => Staff?.Name,
                _ => string.Empty
            };
        }
    }

    [NonPersistent]
    public string TypeOperationString {
        get {
            // Вызываем наш хелпер и получаем Name из атрибута
            return EnumHelper.GetEnumAttribute(_TypeOperation, typeof(EnTypeOperation), EnDisplayAttribute.Name);
        }
    }

    [Association("MainOperation-ChildOperations")]
    public XPCollection<BaseOperation> XPCChildOperations {
        get { return GetCollection<BaseOperation>(nameof(XPCChildOperations)); }
    }

    /// <summary>
    /// Unnamed associations: XPO pairs each one with the single BaseOperation reference on the
    /// child type.
    /// </summary>
    [Association, Aggregated]
    public XPCollection<GoodsSaleSpecification> XPCGoodsSpecification {
        get { return GetCollection<GoodsSaleSpecification>(nameof(XPCGoodsSpecification)); }
    }

    [Association, Aggregated]
    public XPCollection<CashBack> XPCCashBack {
        get { return GetCollection<CashBack>(nameof(XPCCashBack)); }
    }

    [Association, Aggregated]
    public XPCollection<ComponentSpecPlus> XPCComponentSpecPlus {
        get { return GetCollection<ComponentSpecPlus>(nameof(XPCComponentSpecPlus)); }
    }

    [Association, Aggregated]
    public XPCollection<ComponentSpecMinus> XPCComponentSpecMinus {
        get { return GetCollection<ComponentSpecMinus>(nameof(XPCComponentSpecMinus)); }
    }

    [Association, Aggregated]
    public XPCollection<BaseOperationImage> XPCBaseOperationImage {
        get { return GetCollection<BaseOperationImage>(nameof(XPCBaseOperationImage)); }
    }

    [Association, Aggregated]
    public XPCollection<BaseOperationAudio> XPCBaseOperationAudio {
        get { return GetCollection<BaseOperationAudio>(nameof(XPCBaseOperationAudio)); }
    }
}

/// <summary>
/// Mutable transfer shape of an operation. References become integer keys, nullable where the link
/// is optional, and it also carries display strings, sale lines and an optional audio payload.
/// </summary>
public sealed class BaseOperationDTO {
    public int Oid { get; set; }
    public DateTime Date { get; set; }
    public EnTypeOperation TypeOperation { get; set; }
    public string TypeOperationString { get; set; }
    public int BarNameOid { get; set; }
    public int? ClientsOid { get; set; }
    public int? SupplierOid { get; set; }
    public int? StaffOid { get; set; }
    public int? ExpensesOid { get; set; }
    public string Contractor { get; set; }
    public bool IsCard { get; set; }
    public bool IsCashBack { get; set; }
    public decimal Sum { get; set; }
    public string Note { get; set; }
    public int BarNameFromOid { get; set; }
    public int MainOperationOid { get; set; }
    public EnClearReason ClearReason { get; set; }
    public Guid LocalGuid { get; set; }

    public List<GoodsSaleSpecificationDTO> ListGoodsSaleSpecificationDTO { get; set; }

    public BaseOperationAudioDTO? SaleAudio { get; set; }

    /// <summary>
    /// Returns today's money operations for one bar as DTOs. Only Oid, TypeOperationString,
    /// Contractor, Sum, Note and LocalGuid are filled; every other field keeps its default.
    /// </summary>
    public static List<BaseOperationDTO> CreateMoneyOperationDTO(DevExpress.Xpo.UnitOfWork uow, int barNameOid) {
        // These five types are removed from the helper's money list before querying, so they are
        // never returned even if the helper includes them.
        var exclude = new List<EnTypeOperation> {
            EnTypeOperation.MoneyGoodsPlus,
            EnTypeOperation.SalaryPenalty,
            EnTypeOperation.SalaryBonus,
            EnTypeOperation.SalaryMoneyLoss,
            EnTypeOperation.MoneyInputMorning
        };

        EnTypeOperation[] arrMoneys = TorsaRix.Helpers.EnumHelper.GetArrayMoneyOperation()
                                .Where(x => !exclude.Contains(x))
                                .ToArray();
        // The upper bound is exclusive, so an operation stamped exactly at the next midnight
        // belongs to tomorrow.
        CriteriaOperator opCriteria = CriteriaOperator.And(
            new BinaryOperator(nameof(XPO.BarName), barNameOid),
            new BinaryOperator(nameof(XPO.BaseOperation.Date), DateTime.Today.Date, BinaryOperatorType.GreaterOrEqual),
            new BinaryOperator(nameof(XPO.BaseOperation.Date), DateTime.Today.Date.AddDays(1), BinaryOperatorType.Less),
            new InOperator(nameof(XPO.BaseOperation.TypeOperation), arrMoneys)
        );
        // Comparing BarName with an integer matches the referenced bar's key. The collection loads
        // inside the given unit of work once Select enumerates it.
        var listBaseOperation = new XPCollection<BaseOperation>(uow, opCriteria);

        // Contractor and TypeOperationString are evaluated per row here, reading the references of
        // each loaded operation.
        return listBaseOperation.Select(x => new BaseOperationDTO {
            Oid = x.Oid,
            TypeOperationString = x.TypeOperationString,
            Contractor = x.Contractor,
            Sum = x.Sum,
            Note = x.Note,
            LocalGuid = x.LocalGuid
        }).ToList();
    }
}

/// <summary>
/// Audio attached to an operation. It holds unlimited-size audio bytes with a MIME type, plus a
/// transcript, analysis JSON, an analysis time and an error text of up to 50 characters. AnalyzedAt
/// stays null until set.
/// </summary>
[DeferredDeletion(false)]
public class BaseOperationAudio : XPObject {
    public BaseOperationAudio(Session session) : base(session) { }

    BaseOperation _BaseOperation;
    [Association]
    public BaseOperation BaseOperation {
        get => _BaseOperation;
        set => SetPropertyValue(nameof(BaseOperation), ref _BaseOperation, value);
    }

    byte[] _Audio;
    [Size(SizeAttribute.Unlimited)]
    public byte[] Audio {
        get => _Audio;
        set => SetPropertyValue(nameof(Audio), ref _Audio, value);
    }

    string _MimeType;
    [Size(50)]
    public string MimeType {
        get => _MimeType;
        set => SetPropertyValue(nameof(MimeType), ref _MimeType, value);
    }

    string _Transcript;
    [Size(SizeAttribute.Unlimited)]
    public string Transcript {
        get => _Transcript;
        set => SetPropertyValue(nameof(Transcript), ref _Transcript, value);
    }

    string _AnalysisJson;
    [Size(SizeAttribute.Unlimited)]
    public string AnalysisJson {
        get => _AnalysisJson;
        set => SetPropertyValue(nameof(AnalysisJson), ref _AnalysisJson, value);
    }

    DateTime? _AnalyzedAt;
    public DateTime? AnalyzedAt {
        get => _AnalyzedAt;
        set => SetPropertyValue(nameof(AnalyzedAt), ref _AnalyzedAt, value);
    }

    string _AnalysisError;
    [Size(50)]
    public string AnalysisError {
        get => _AnalysisError;
        set => SetPropertyValue(nameof(AnalysisError), ref _AnalysisError, value);
    }
}

/// <summary>
/// Audio payload for transfer, with the bytes carried as the Hex string alongside their MimeType.
/// </summary>
public sealed class BaseOperationAudioDTO {
    public string Hex { get; init; }
    public string MimeType { get; init; }
}

/// <summary>
/// Image attached to an operation. The ImageEditor attribute lets DevExpress editors show the
/// stored bytes as a picture.
/// </summary>
[DeferredDeletion(false)]
public class BaseOperationImage : XPObject {
    public BaseOperationImage(Session session) : base(session) { }

    BaseOperation _BaseOperation;
    [Association]
    public BaseOperation BaseOperation {
        get => _BaseOperation;
        set => SetPropertyValue(nameof(BaseOperation), ref _BaseOperation, value);
    }

    byte[] _Image;
    [Size(SizeAttribute.Unlimited), DevExpress.Persistent.Base.ImageEditor()]
    public byte[] Image {
        get => _Image;
        set => SetPropertyValue(nameof(Image), ref _Image, value);
    }
}
