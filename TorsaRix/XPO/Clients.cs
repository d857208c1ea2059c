/*
 * Persists a client record on top of BaseCatalog through XPO. It keeps the phone, discount,
 * creation date, device identifier and push code. Just before each save it takes the spaces out of
 * the phone and fills in a missing creation date.
 */
using DevExpress.Xpo;

namespace TorsaRix.XPO;

[DeferredDeletion(false)]
public sealed class Clients(Session session) : BaseCatalog(session)
{
    private string? _Phone;
    private int _Discount;
    private DateTime _DateCreate;
    private string? _DeviceID;
    private int _PushCode;

    /// <summary>
    /// The column holds at most 20 characters. The unique index rejects a second client whose
    /// stored phone matches, and phones are compared in the form OnSaving leaves them, without
    /// spaces.
    /// </summary>
    [Size(20)]
    [Indexed(Unique = true)]
    public string? Phone
    {
        get => _Phone;
        set => SetPropertyValue(nameof(Phone), ref _Phone, value);
    }

    [ColumnDefaultValue(0)]
    public int Discount
    {
        get => _Discount;
        set => SetPropertyValue(nameof(Discount), ref _Discount, value);
    }

    public DateTime DateCreate
    {
        get => _DateCreate;
        set => SetPropertyValue(nameof(DateCreate), ref _DateCreate, value);
    }

    [Size(15)]
    public string? DeviceID
    {
        get => _DeviceID;
        set => SetPropertyValue(nameof(DeviceID), ref _DeviceID, value);
    }

    public int PushCode
    {
        get => _PushCode;
        set => SetPropertyValue(nameof(PushCode), ref _PushCode, value);
    }

    protected override void OnSaving()
    {
        base.OnSaving();
        // Phone must be set before saving, because Replace is called on it directly. For example,
        // "050 123 45 67" is stored as "0501234567".
        Phone = Phone!.Replace(" ", "");

        // An unset DateCreate still holds DateTime.MinValue, and is filled with today's date at
        // midnight. A date assigned earlier is kept.
        if (DateCreate == DateTime.MinValue)
            DateCreate = DateTime.Today;
    }
}
