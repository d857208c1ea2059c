/*
 * Persistent image blob attached to one goods item. On each save over the global connection it
 * stamps DateUpdate with the local time cut to whole seconds, and other connections keep the value
 * that is already there. GoodsImageDTO carries the goods oid and the image as a Hex string.
 */
using TorsaRix.Helpers;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;

namespace TorsaRix.XPO
{
    [DeferredDeletion(false)]
    public class GoodsImage : XPObject
    {
        public GoodsImage(Session session) : base(session) { }

        public Goods? Goods
        {
            get => _Goods;
            set => SetPropertyValue(nameof(Goods), ref _Goods, value);
        }
        private Goods? _Goods;

        /// <summary>
        /// Unlimited size maps the bytes to a large binary column, and ImageEditor lets the UI show
        /// them as a picture.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        [ImageEditor()]
        public byte[] Image
        {
            get => _Image;
            set => SetPropertyValue(nameof(Image), ref _Image, value);
        }
        private byte[] _Image;

        public DateTime DateUpdate
        {
            get => _DateUpdate;
            set => SetPropertyValue(nameof(DateUpdate), ref _DateUpdate, value);
        }
        private DateTime _DateUpdate;

        /// <summary>
        /// Writes the backing field directly, so the stamp raises no property change; rebuilding
        /// from components drops the milliseconds, so 45.678 seconds is stored as 45.
        /// </summary>
        protected override void OnSaving()
        {
            if (ConnectionHelper.IsGlobalConnection(Session))
            {
                DateTime now = DateTime.Now;
                _DateUpdate = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
            }
            base.OnSaving();
        }
    }

    /// <summary>
    /// Goods is the referenced oid, not the object.
    /// </summary>
    public sealed class GoodsImageDTO
    {
        public int Oid { get; init; }
        public int Goods { get; init; }
        public string? Hex { get; init; }
        public string? DateUpdate { get; init; }
    }
}
