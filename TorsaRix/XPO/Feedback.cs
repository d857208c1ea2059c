/*
 * Stores one feedback message for a bar, with the sender's phone and the text, capped at 20 and
 * 500 characters. New objects are stamped with the current local time.
 */
using DevExpress.Xpo;

namespace TorsaRix.XPO;

[DeferredDeletion(false)]
public sealed class Feedback(Session session) : XPObject(session)
{
    private DateTime _Date;
    private BarName? _BarName;
    private string? _Phone;
    private string? _Text;

    public DateTime Date
    {
        get => _Date;
        set => SetPropertyValue(nameof(Date), ref _Date, value);
    }

    [Association("BarName-Feedback")]
    public BarName? BarName
    {
        get => _BarName;
        set => SetPropertyValue(nameof(BarName), ref _BarName, value);
    }

    [Size(20)]
    public string? Phone
    {
        get => _Phone;
        set => SetPropertyValue(nameof(Phone), ref _Phone, value);
    }

    [Size(500)]
    public string? Text
    {
        get => _Text;
        set => SetPropertyValue(nameof(Text), ref _Text, value);
    }

    public override void AfterConstruction()
    {
        base.AfterConstruction();
        // Runs only for objects created in code, so loaded feedback keeps its stored date. The
        // stamp includes the time of day.
        _Date = DateTime.Now;
    }
}
