using DevExpress.Xpo;
using TorsaRix.XPO;

namespace TorsaRix.Helpers
{
    /// <summary>
    /// The app's local SQLite data layer and the units of work on it.
    /// </summary>
    public static class ConnectionHelper
    {
        static SQLiteDataLayer? localDataLayer;

        /// <summary>
        /// The persistent classes the local database holds, Settings left out: resetting the app empties
        /// these tables and keeps the settings. BaseCatalog is NonPersistent and has no table.
        /// </summary>
        public static IReadOnlyList<Type> ListXPObject { get; } = typeof(Settings).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(XPObject)) && !t.IsAbstract && t != typeof(Settings)
                && !t.IsDefined(typeof(NonPersistentAttribute), false))
            .OrderBy(t => t.Name)
            .ToList();

        /// <summary>
        /// Opens (or creates) the database file with the whole schema. The unique indexes on
        /// GoodsPrice(Goods) and GoodsImage(Goods) serve the import's ON CONFLICT(Goods) upserts: locally a
        /// goods item has one price and one image, while the shared model keeps a price per bar.
        /// </summary>
        public static void SetSQLiteDataLayer(string sqlitePath)
        {
            localDataLayer = new SQLiteDataLayer(sqlitePath, ListXPObject.Append(typeof(Settings)));
            using var uow = new UnitOfWork(localDataLayer);
            uow.ExecuteNonQuery("CREATE UNIQUE INDEX IF NOT EXISTS \"uGoods_GoodsPrice\" ON \"GoodsPrice\" (\"Goods\")");
            uow.ExecuteNonQuery("CREATE UNIQUE INDEX IF NOT EXISTS \"uGoods_GoodsImage\" ON \"GoodsImage\" (\"Goods\")");
        }

        /// <summary>
        /// A new unit of work on the local database; the caller disposes it.
        /// </summary>
        public static UnitOfWork GetLocalUnitOfWork()
        {
            return new UnitOfWork(localDataLayer ?? throw new InvalidOperationException("SetSQLiteDataLayer has not been called."));
        }

        /// <summary>
        /// Whether the session works on the global (server) connection. The app opens only the local
        /// database, so every session is local.
        /// </summary>
        public static bool IsGlobalConnection(Session session)
        {
            return false;
        }
    }
}
