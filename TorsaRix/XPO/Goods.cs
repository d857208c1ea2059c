/*
 * Defines a sellable product catalog entry in a required GoodsGroup, with NameRu, ingredient text,
 * and cashback, verified and image flags. It owns its GoodsPrice and GoodsComposition lines, finds
 * its GoodsImage with a query, and reports the highest price as TopPrice. When it is saved through
 * a session that ConnectionHelper treats as global, it first copies its DateUpdate onto each price
 * and onto the image.
 */
using TorsaRix.Helpers;
using DevExpress.Xpo;
using System.ComponentModel.DataAnnotations;

namespace TorsaRix.XPO;

[DeferredDeletion(false)]
public sealed class Goods(Session session) : BaseCatalog(session)
{
    private GoodsGroup _GoodsGroup = null!;
    private string? _NameRu;
    private string? _IngredientsText;
    private bool _IsCashBack;
    private bool _IsVerified;
    private bool _IsHasImage;

    [Required]
    [Association]
    [Indexed("Name", Unique = true, Name = "goods-name-group")]
    public GoodsGroup GoodsGroup
    {
        get => _GoodsGroup;
        set => SetPropertyValue(nameof(GoodsGroup), ref _GoodsGroup, value);
    }

    [Size(150)]
    public string NameRu
    {
        // The field starts null, so a new object returns null here, despite the non-nullable type,
        // until a value is assigned.
        get => _NameRu!;
        set => SetPropertyValue(nameof(NameRu), ref _NameRu, value);
    }

    [Size(500)]
    public string IngredientsText
    {
        get => _IngredientsText!;
        set => SetPropertyValue(nameof(IngredientsText), ref _IngredientsText, value);
    }

    [ColumnDefaultValue(true)]
    public bool IsCashBack
    {
        get => _IsCashBack;
        set => SetPropertyValue(nameof(IsCashBack), ref _IsCashBack, value);
    }

    [ColumnDefaultValue(false)]
    public bool IsVerified
    {
        get => _IsVerified;
        set => SetPropertyValue(nameof(IsVerified), ref _IsVerified, value);
    }

    [ColumnDefaultValue(false)]
    public bool IsHasImage
    {
        get => _IsHasImage;
        set => SetPropertyValue(nameof(IsHasImage), ref _IsHasImage, value);
    }

    protected override void OnSaving()
    {
        // Dates are copied only for a global session. DateUpdate is read before base.OnSaving
        // runs, so the prices and the image receive the value it holds at that moment.
        if (ConnectionHelper.IsGlobalConnection(Session))
        {
            foreach (var goodsPrise in XPCGoodsPrice) goodsPrise?.DateUpdate = DateUpdate;
            GoodsImage?.DateUpdate = DateUpdate;
        }

        base.OnSaving();
    }

    /// <summary>
    /// Aggregated makes the prices part of the goods, so XPO deletes them along with it. The
    /// compositions below are aggregated the same way.
    /// </summary>
    [Association]
    [Aggregated]
    public XPCollection<GoodsPrice> XPCGoodsPrice => GetCollection<GoodsPrice>();

    [Association]
    [Aggregated]
    public XPCollection<GoodsComposition> XPCGoodsComposition => GetCollection<GoodsComposition>();


    /// <summary>
    /// This value is not stored. Each read asks the session for the GoodsImage whose Goods equals
    /// this Oid, so every access repeats the lookup and returns null when no image exists.
    /// </summary>
    [NonPersistent]
    public GoodsImage? GoodsImage => Session.FindObject<GoodsImage>(
        DevExpress.Data.Filtering.CriteriaOperator.Parse("Goods == ?", Oid));

    /// <summary>
    /// Evaluates the alias as the largest Price among the owned price rows. With no prices the
    /// aggregate yields null, and Convert.ToDecimal turns that into 0.
    /// </summary>
    [PersistentAlias("XPCGoodsPrice.Max(Price)")]
    public decimal TopPrice => Convert.ToDecimal(EvaluateAlias(nameof(TopPrice)));

    /// <summary>
    /// The unnamed association pairs with the Goods reference on GoodsSaleSpecification, matched by
    /// type.
    /// </summary>
    [Association]
    public XPCollection<GoodsSaleSpecification> XPCGoodsSaleSppecification =>
        GetCollection<GoodsSaleSpecification>();
}
