/*
 * Cashback amount for a client, kept as a child of an operation. BaseOperation.XPCCashBack is
 * aggregated, so these rows are deleted with their operation. The client is a plain reference.
 */
using DevExpress.Xpo;

namespace TorsaRix.XPO;

[DeferredDeletion(false)]
public sealed class CashBack : XPObject {
    public CashBack(Session session) : base(session) { }


    BaseOperation _BaseOperation;
    [Association]
    public BaseOperation BaseOperation {
        get => _BaseOperation;
        set => SetPropertyValue(nameof(BaseOperation), ref _BaseOperation, value);
    }

    Clients _Clients;
    public Clients Clients {
        get => _Clients;
        set => SetPropertyValue(nameof(Clients), ref _Clients, value);
    }
    
    decimal _Sum;
    [DbType("decimal(18, 2)")]
    public decimal Sum {
        get => _Sum;
        set => SetPropertyValue(nameof(Sum), ref _Sum, value);
    }
}
