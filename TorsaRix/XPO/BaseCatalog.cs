/*
 * Shared base for catalog entities, holding a required name of up to 150 characters, an active
 * flag and an update stamp. As a non-persistent class it has no table of its own, so descendants
 * store these fields in theirs. BaseCatalogDTO flattens the values, with the flag as an integer
 * and the date as text.
 */
using TorsaRix.Helpers;
using DevExpress.Xpo;
using System.ComponentModel.DataAnnotations;

namespace TorsaRix.XPO;

[NonPersistent]
public class BaseCatalog : XPObject {
    public BaseCatalog() {}

    public BaseCatalog(Session session) : base(session) { }

    string _Name;
    [Size(150), Nullable(false), Required]
    public string Name {
        get => _Name;
        set => SetPropertyValue(nameof(Name), ref _Name, value);
    }

    bool _IsActive;
    [ColumnDefaultValue(true)]
    public bool IsActive {
        get => _IsActive;
        set => SetPropertyValue(nameof(IsActive), ref _IsActive, value);
    }

    DateTime _DateUpdate;
    public DateTime DateUpdate {
        get => _DateUpdate;
        set => SetPropertyValue(nameof(DateUpdate), ref _DateUpdate, value);
    }


    public override void AfterConstruction() {
        base.AfterConstruction();
        // Assigned on the field, so new objects start active without raising a change
        // notification.
        _IsActive = true;
    }

    protected override void OnSaving() {
        // Only sessions that ConnectionHelper reports as global refresh the stamp. The rebuild
        // drops milliseconds, so 14:05:07.891 is saved as 14:05:07.
        if(ConnectionHelper.IsGlobalConnection(Session)) {
            DateTime dt = DateTime.Now;
            _DateUpdate = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
        }

        base.OnSaving();
    }

    [NonPersistent]
    public bool IsInActive {
        get { return !IsActive; }
    }
}

public sealed class BaseCatalogDTO {
    public int Oid { get; init; }
    public string Name { get; init; }
    public int IsActive { get; init; }
    public string DateUpdate { get; init; }
}
