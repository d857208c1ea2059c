/*
 * Pulls catalog data from the core service's /api/import endpoints into the local SQLite database,
 * either incrementally or as a full reload. Every catalog import goes through ImportEntityAsync,
 * which picks a since-date, sends a GET with that date and userId, and runs one INSERT per
 * returned JSON item, adding an ON CONFLICT upsert clause only when the target is a production
 * table. The incremental path writes straight into production tables and collects the names of
 * changed goods for display. The full path recreates empty _staging copies of ten tables and fills
 * them from FullReloadSince onward. It then replaces production contents, including the
 * happy-hours actions, inside one BEGIN IMMEDIATE transaction.
 */
using System.Globalization;
using System.Net.Http.Json;
using TorsaRix;
using TorsaRix.Helpers;
using TorsaRix.XPO;
using DevExpress.Xpo;
using Microsoft.AspNetCore.WebUtilities;

namespace GarteZo.Helpers
{
    public static class ImportHelper
    {
        /// <summary>
        /// Used only for the Clients DateUpdate literal; the other importers write DateUpdate
        /// through Convert.ToString.
        /// </summary>
        private static readonly string SQLITE_FORMAT = "yyyy-MM-dd HH:mm:ss";

        /// <summary>Дата, с которой выполняется полная загрузка.</summary>
        private static readonly DateTime FullReloadSince = new DateTime(2000, 1, 1);

        /// <summary>
        /// Ten tables that get a "_staging" twin for the full reload; EnsureStagingTables and
        /// ClearStagingTables walk this list, while the commit order is spelled out separately in
        /// CommitStagingToProductionAsync.
        /// </summary>
        private static readonly string[] CatalogStagingTables =
        {
            "BarName",
            "Expenses",
            "GoodsSyrop",
            "Staff",
            "Supplier",
            "Clients",
            "GoodsGroup",
            "Goods",
            "GoodsPrice",
            "GoodsImage"
        };

        /// <summary>
        /// Maps a production table name to its staging twin, e.g. "Goods" becomes "Goods_staging".
        /// </summary>
        private static string StagingTable(string table) => $"{table}_staging";

        /// <summary>
        /// Ordinal suffix test that the Upsert* builders use to tell staging targets from
        /// production ones.
        /// </summary>
        private static bool IsStagingTable(string tableName)
        {
            return tableName.EndsWith("_staging", StringComparison.Ordinal);
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL literal, e.g. O'Brien
        /// becomes O''Brien; a null stays null and is interpolated as an empty string, giving ''.
        /// </summary>
        private static string? SqlText(string? value) => value?.Replace("'", "''");

        public static async Task GetBarNameFromSQLServer()
        {
            await ImportBaseCatalog("BarName");
        }

        /// <summary>
        /// Staging tables are built with CREATE TABLE AS SELECT, which in SQLite copies no PRIMARY
        /// KEY or UNIQUE constraint, so an ON CONFLICT target would be rejected there; they get a
        /// plain INSERT into tables that were just emptied.
        /// </summary>
        private static string UpsertByOid(string targetTable)
        {
            return IsStagingTable(targetTable)
                ? string.Empty
                : " ON CONFLICT(Oid) DO UPDATE SET Name = excluded.Name, IsActive = excluded.IsActive, DateUpdate = excluded.DateUpdate";
        }

        private static string UpsertClients(string targetTable)
        {
            return IsStagingTable(targetTable)
                ? string.Empty
                : " ON CONFLICT(Oid) DO UPDATE SET Name = excluded.Name, IsActive = excluded.IsActive, Phone = excluded.Phone, DeviceID = excluded.DeviceID, Discount = excluded.Discount, DateUpdate = excluded.DateUpdate";
        }

        private static string UpsertGoodsGroup(string targetTable)
        {
            return IsStagingTable(targetTable)
                ? string.Empty
                : " ON CONFLICT(Oid) DO UPDATE SET Name = excluded.Name, IsActive = excluded.IsActive, Color = excluded.Color, Icon = excluded.Icon, IsAlcohol = excluded.IsAlcohol, DateUpdate = excluded.DateUpdate";
        }

        private static string UpsertGoods(string targetTable)
        {
            return IsStagingTable(targetTable)
                ? string.Empty
                : " ON CONFLICT(Oid) DO UPDATE SET Name = excluded.Name, IsActive = excluded.IsActive, NameRu = excluded.NameRu, IsCashBack = excluded.IsCashBack, GoodsGroup = excluded.GoodsGroup, DateUpdate = excluded.DateUpdate";
        }

        /// <summary>
        /// Unlike the Oid-keyed builders, price rows conflict on Goods, so a repeated Goods value
        /// overwrites BarName, Price and DateUpdate.
        /// </summary>
        private static string UpsertGoodsPrice(string targetTable)
        {
            return IsStagingTable(targetTable)
                ? string.Empty
                : " ON CONFLICT(Goods) DO UPDATE SET BarName = excluded.BarName, Price = excluded.Price, DateUpdate = excluded.DateUpdate";
        }

        private static string UpsertGoodsImage(string targetTable)
        {
            return IsStagingTable(targetTable)
                ? string.Empty
                : " ON CONFLICT(Goods) DO UPDATE SET Image = excluded.Image, DateUpdate = excluded.DateUpdate";
        }

        /// <summary>
        /// Incremental import into production tables; returns Error=false with changed goods names,
        /// or Error=true with the exception message as the only item.
        /// </summary>
        public static async Task<(bool Error, HashSet<string> Items)> GetAllBaseTableFromSQLServer()
        {
            try
            {
                var newItems = new HashSet<string>();

                // Base catalogs swallow their own errors, so one failing table does not stop the
                // rest; the later imports throw into the catch below.
                await ImportBaseCatalog("BarName");
                await ImportBaseCatalog("Expenses");
                await ImportBaseCatalog("GoodsSyrop");
                await ImportBaseCatalog("Staff");
                await ImportBaseCatalog("Supplier");

                // Order follows the references in the SQL: goods carry a GoodsGroup oid, and
                // prices and images carry a Goods oid.
                await ImportClients();
                await ImportGoodsGroup();
                // The same set collects names from goods and price imports, so a goods item
                // changed in both appears once.
                await ImportGoods(newItems);
                await ImportGoodsPrice(newItems);
                await ImportGoodsImage();

                if (CommonAppHelper.IsHappyHoursEnabled)
                    await ImportActionHappyHours();

                // Caps the list for display: with 15 names, nine of them (HashSet order is
                // unspecified) plus a trailing marker entry are returned, ten in all.
                if (newItems.Count > 9)
                {
                    var sample = newItems.Take(9).ToHashSet();
                    sample.Add("И другие позиции");
                    return (false, sample);
                }

                return (false, newItems);
            }
            catch (Exception ex)
            {
                return (true, new HashSet<string> { ex.Message });
            }
        }

        /// <summary>
        /// Полная загрузка справочников в staging-таблицы и перенос их в рабочие таблицы одной транзакцией.
        /// </summary>
        public static async Task<(bool Error, HashSet<string> Items)> ReloadAllBaseTablesFullAsync()
        {
            try
            {
                // Dropping and recreating first means any column added to a production table shows
                // up in its staging copy.
                EnsureStagingTables();
                ClearStagingTables();

                // Every import is given FullReloadSince instead of the local maximum DateUpdate,
                // and base catalogs propagate errors so any failure aborts before production is
                // touched.
                await ImportBaseCatalog("BarName", StagingTable("BarName"),
                    FullReloadSince, propagateErrors: true);
                await ImportBaseCatalog("Expenses", StagingTable("Expenses"),
                    FullReloadSince, propagateErrors: true);
                await ImportBaseCatalog("GoodsSyrop", StagingTable("GoodsSyrop"),
                    FullReloadSince, propagateErrors: true);
                await ImportBaseCatalog("Staff", StagingTable("Staff"),
                    FullReloadSince, propagateErrors: true);
                await ImportBaseCatalog("Supplier", StagingTable("Supplier"),
                    FullReloadSince, propagateErrors: true);

                await ImportClients(StagingTable("Clients"), FullReloadSince);
                await ImportGoodsGroup(StagingTable("GoodsGroup"), FullReloadSince);
                await ImportGoods(new HashSet<string>(), StagingTable("Goods"), FullReloadSince);
                await ImportGoodsPrice(new HashSet<string>(), StagingTable("GoodsPrice"), FullReloadSince);
                await ImportGoodsImage(StagingTable("GoodsImage"), FullReloadSince);

                // Actions are fetched before the commit so no network call happens while the write
                // transaction is open.
                List<ActionHappyHoursDTO>? actionDtos = null;
                if (CommonAppHelper.IsHappyHoursEnabled)
                    actionDtos = await FetchActionHappyHoursAsync();

                await CommitStagingToProductionAsync(actionDtos);
                // Reached only after a successful commit; after a failure the staging rows stay
                // until the next run drops them.
                ClearStagingTables();
                return (false, new HashSet<string>());
            }
            catch (Exception ex)
            {
                return (true, new HashSet<string> { ex.Message });
            }
        }

        /// <summary>
        /// Пересоздаёт staging-таблицы по схеме рабочих таблиц.
        /// </summary>
        private static void EnsureStagingTables()
        {
            using var uow = ConnectionHelper.GetLocalUnitOfWork();
            foreach (var table in CatalogStagingTables)
            {
                uow.ExecuteNonQuery($"DROP TABLE IF EXISTS {StagingTable(table)}");
                // WHERE 0 selects no rows, so this copies only the column layout of the production
                // table.
                uow.ExecuteNonQuery($"CREATE TABLE IF NOT EXISTS {StagingTable(table)} AS SELECT * FROM {table} WHERE 0");
            }
        }

        private static void ClearStagingTables()
        {
            using var uow = ConnectionHelper.GetLocalUnitOfWork();
            foreach (var table in CatalogStagingTables)
                uow.ExecuteNonQuery($"DELETE FROM {StagingTable(table)}");
        }

        private static async Task CommitStagingToProductionAsync(List<ActionHappyHoursDTO>? actionDtos)
        {
            using var uow = ConnectionHelper.GetLocalUnitOfWork();
            // BEGIN IMMEDIATE takes SQLite's write lock at once, so readers never see production
            // half deleted and half refilled.
            uow.ExecuteNonQuery("BEGIN IMMEDIATE");

            try
            {
                // Deletes run from referencing tables (actions, images, prices, goods) down to the
                // referenced ones, and the inserts below run the other way round.
                uow.ExecuteNonQuery("DELETE FROM ActionBarName");
                uow.ExecuteNonQuery("DELETE FROM ActionGoodsGroup");
                // Action tables are emptied even when actionDtos is null, i.e. when happy hours
                // are disabled.
                uow.ExecuteNonQuery("DELETE FROM ActionHappyHours");
                uow.ExecuteNonQuery("DELETE FROM GoodsImage");
                uow.ExecuteNonQuery("DELETE FROM GoodsPrice");
                uow.ExecuteNonQuery("DELETE FROM Goods");
                uow.ExecuteNonQuery("DELETE FROM GoodsGroup");
                uow.ExecuteNonQuery("DELETE FROM Clients");
                uow.ExecuteNonQuery("DELETE FROM Staff");
                uow.ExecuteNonQuery("DELETE FROM Supplier");
                uow.ExecuteNonQuery("DELETE FROM Expenses");
                uow.ExecuteNonQuery("DELETE FROM GoodsSyrop");
                uow.ExecuteNonQuery("DELETE FROM BarName");

                uow.ExecuteNonQuery($"INSERT INTO BarName SELECT * FROM {StagingTable("BarName")}");
                uow.ExecuteNonQuery($"INSERT INTO Expenses SELECT * FROM {StagingTable("Expenses")}");
                uow.ExecuteNonQuery($"INSERT INTO GoodsSyrop SELECT * FROM {StagingTable("GoodsSyrop")}");
                uow.ExecuteNonQuery($"INSERT INTO Staff SELECT * FROM {StagingTable("Staff")}");
                uow.ExecuteNonQuery($"INSERT INTO Supplier SELECT * FROM {StagingTable("Supplier")}");
                uow.ExecuteNonQuery($"INSERT INTO Clients SELECT * FROM {StagingTable("Clients")}");
                uow.ExecuteNonQuery($"INSERT INTO GoodsGroup SELECT * FROM {StagingTable("GoodsGroup")}");
                uow.ExecuteNonQuery($"INSERT INTO Goods SELECT * FROM {StagingTable("Goods")}");
                uow.ExecuteNonQuery($"INSERT INTO GoodsPrice SELECT * FROM {StagingTable("GoodsPrice")}");
                uow.ExecuteNonQuery($"INSERT INTO GoodsImage SELECT * FROM {StagingTable("GoodsImage")}");

                // Runs after BarName and GoodsGroup are refilled so its GetObjectByKey lookups can
                // find the new rows.
                if (actionDtos != null)
                    ApplyActionHappyHours(uow, actionDtos);

                // Flushes the XPO objects created by ApplyActionHappyHours while the explicit
                // transaction is still open.
                uow.CommitChanges();
                uow.ExecuteNonQuery("COMMIT");
            }
            catch
            {
                // Restores the previous production contents and rethrows so
                // ReloadAllBaseTablesFullAsync reports the error.
                uow.ExecuteNonQuery("ROLLBACK");
                throw;
            }
        }

        /// <summary>
        /// Shared fetch-and-write pipeline; buildUpsertSql turns one DTO plus the target table name
        /// into a complete SQL statement.
        /// </summary>
        private static async Task ImportEntityAsync<TDto>(
            string table,
            string apiEndpoint,
            Func<TDto, string, string> buildUpsertSql,
            Dictionary<string, string>? extraQueryParams = null,
            Action<TDto>? onItemImported = null,
            string? targetTable = null,
            DateTime? sinceDateOverride = null)
        {
            // Without an explicit target, rows go to the table named by table itself.
            targetTable ??= table;
            using var uow = ConnectionHelper.GetLocalUnitOfWork();

            // The since-date is always read from the table named by table, never from the target;
            // an empty table yields the literal default, so everything updated since then is
            // requested.
            var sinceDateTime = sinceDateOverride ?? Convert.ToDateTime(
                uow.ExecuteScalar($"SELECT IFNULL(Max(DateUpdate),'2000-01-01 00:00:00') FROM {table}"));

            // "o" is the round-trip format, so the date reaches the server with full precision and
            // offset kind.
            var queryParams = new Dictionary<string, string>
            {
                ["dateUpdate"] = sinceDateTime.ToString("o"),
                ["userId"] = CommonAppHelper.UserId
            };
            if (extraQueryParams != null)
            {
                // Extra parameters are assigned by key, so they can add to or replace dateUpdate
                // and userId.
                foreach (var kv in extraQueryParams)
                    queryParams[kv.Key] = kv.Value;
            }

            var requestUri = QueryHelpers.AddQueryString(apiEndpoint, queryParams);
            using var request = CoreServiceApi.CreateRequest(HttpMethod.Get, requestUri);
            using var response = await CoreServiceApi.HttpLongTime.SendAsync(request).ConfigureAwait(false);
            // A non-success status throws HttpRequestException, which the callers either swallow
            // or turn into an error result.
            response.EnsureSuccessStatusCode();

            // A null JSON body is treated as an empty list, so nothing is written.
            var items = await response.Content.ReadFromJsonAsync<List<TDto>>().ConfigureAwait(false) ?? new List<TDto>();
            foreach (var item in items)
            {
                // Statements run one by one without an explicit transaction, so an exception
                // partway leaves the rows already written in place.
                uow.ExecuteNonQuery(buildUpsertSql(item, targetTable));
                onItemImported?.Invoke(item);
            }
        }

        /// <param name="propagateErrors">Пробрасывать исключения (иначе они подавляются).</param>
        private static async Task ImportBaseCatalog(string table, string? targetTable = null, DateTime? sinceDateOverride = null, bool propagateErrors = false)
        {
            // One endpoint serves all five base catalogs; the "table" query parameter tells them
            // apart.
            try
            {
                await ImportEntityAsync<BaseCatalogDTO>(
                    table,
                    "/api/import/basecatalog",
                    (item, target) =>
                        $"INSERT INTO {target} (Oid, Name, IsActive, DateUpdate) VALUES ({item.Oid}, '{SqlText(item.Name)}', {item.IsActive}, '{SqlText(Convert.ToString(item.DateUpdate))}'){UpsertByOid(target)}",
                    new Dictionary<string, string> { ["table"] = table },
                    targetTable: targetTable,
                    sinceDateOverride: sinceDateOverride);
            }
            catch when (!propagateErrors)
            {
            }
        }

        private static async Task ImportClients(string? targetTable = null, DateTime? sinceDateOverride = null)
        {
            await ImportEntityAsync<ClientsDTO>(
                "Clients",
                "/api/import/clients",
                (item, target) =>
                    $"INSERT INTO {target} (Oid, Name, IsActive, Phone, DeviceID, Discount, DateUpdate) VALUES ({item.Oid}, '{SqlText(item.Name)}', {Convert.ToInt32(item.IsActive)}, '{SqlText(item.Phone)}', '{SqlText(item.DeviceID)}', {item.Discount}, '{item.DateUpdate.ToString(SQLITE_FORMAT)}'){UpsertClients(target)}",
                    targetTable: targetTable,
                    sinceDateOverride: sinceDateOverride);
        }

        private static async Task ImportGoodsGroup(string? targetTable = null, DateTime? sinceDateOverride = null)
        {
            await ImportEntityAsync<GoodsGroupDTO>(
                "GoodsGroup",
                "/api/import/goodsgroup",
                (item, target) =>
                    $"INSERT INTO {target} (Oid, Name, IsActive, Color, Icon, IsAlcohol, DateUpdate) VALUES ({item.Oid}, '{SqlText(item.Name)}', {item.IsActive}, '{SqlText(item.Color)}', '{SqlText(item.Icon)}', {item.IsAlcohol}, '{SqlText(Convert.ToString(item.DateUpdate))}'){UpsertGoodsGroup(target)}",
                    targetTable: targetTable,
                    sinceDateOverride: sinceDateOverride);
        }

        private static async Task ImportGoods(HashSet<string> newItems, string? targetTable = null, DateTime? sinceDateOverride = null)
        {
            await ImportEntityAsync<GoodsDTO>(
                "Goods",
                "/api/import/goods",
                (item, target) =>
                    $"INSERT INTO {target} (Oid, Name, IsActive, NameRu, IsCashBack, GoodsGroup, DateUpdate) VALUES ({item.Oid}, '{SqlText(item.Name)}', {Convert.ToInt32(item.IsActive)}, '{SqlText(item.NameRu)}', {item.IsCashback}, {item.GoodsGroupOid}, '{SqlText(Convert.ToString(item.DateUpdate))}'){UpsertGoods(target)}",
                onItemImported: item => newItems.Add(item.Name),
                    targetTable: targetTable,
                    sinceDateOverride: sinceDateOverride);
        }

        private static async Task ImportGoodsPrice(HashSet<string> newItems, string? targetTable = null, DateTime? sinceDateOverride = null)
        {
            await ImportEntityAsync<GoodsPriceDTO>(
                "GoodsPrice",
                "/api/import/goodsprice",
                (item, target) =>
                    $"INSERT INTO {target} (Goods, BarName, Price, DateUpdate) VALUES ({item.Goods}, {item.BarName}, {item.Price.ToString(CultureInfo.InvariantCulture)}, '{SqlText(Convert.ToString(item.DateUpdate))}'){UpsertGoodsPrice(target)}",
                new Dictionary<string, string>
                    {
                        ["barNameOid"] = CommonAppHelper.BarNameOid.ToString()
                    },
                    onItemImported: item => newItems.Add(item.GoodsName),
                    targetTable: targetTable,
                    sinceDateOverride: sinceDateOverride);
        }

        private static async Task ImportGoodsImage(string? targetTable = null, DateTime? sinceDateOverride = null)
        {
            await ImportEntityAsync<GoodsImageDTO>(
                "GoodsImage",
                "/api/import/goodsimage",
                (item, target) =>
                    $"INSERT INTO {target} (Goods, Image, DateUpdate) VALUES ({item.Goods}, X'{SqlText(item.Hex)}', '{SqlText(Convert.ToString(item.DateUpdate))}'){UpsertGoodsImage(target)}",
                    targetTable: targetTable,
                    sinceDateOverride: sinceDateOverride);
        }

        /// <summary>
        /// No dateUpdate is sent, so the whole action list is returned each time.
        /// </summary>
        private static async Task<List<ActionHappyHoursDTO>> FetchActionHappyHoursAsync()
        {
            var queryParams = new Dictionary<string, string>
            {
                ["userId"] = CommonAppHelper.UserId
            };
            var requestUri = QueryHelpers.AddQueryString("/api/import/actionhappyhours", queryParams);
            using var request = CoreServiceApi.CreateRequest(HttpMethod.Get, requestUri);
            using var response = await CoreServiceApi.HttpLongTime.SendAsync(request).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadFromJsonAsync<List<ActionHappyHoursDTO>>().ConfigureAwait(false)
                   ?? new List<ActionHappyHoursDTO>();
        }

        private static async Task ImportActionHappyHours()
        {
            // Fetching before the deletes means a network failure leaves the existing actions
            // untouched.
            var items = await FetchActionHappyHoursAsync();

            using var uow = ConnectionHelper.GetLocalUnitOfWork();
            uow.ExecuteNonQuery("DELETE FROM ActionBarName");
            uow.ExecuteNonQuery("DELETE FROM ActionGoodsGroup");
            uow.ExecuteNonQuery("DELETE FROM ActionHappyHours");
            ApplyActionHappyHours(uow, items);
            uow.CommitChanges();
        }

        private static void ApplyActionHappyHours(UnitOfWork uow, List<ActionHappyHoursDTO> items)
        {
            // Each DTO becomes one ActionHappyHours object plus one link object per listed bar oid
            // and per listed group oid, all tracked by uow until CommitChanges.
            foreach (var dto in items)
            {
                var actionHours = new ActionHappyHours(uow)
                {
                    Guid = dto.Guid,
                    DayOfWeek = dto.DayOfWeek,
                    From = dto.From,
                    To = dto.To,
                    IsActive = dto.IsActive,
                    IsCashBack = dto.IsCashBack,
                    Discount = dto.Discount
                };

                foreach (var barNameOid in dto.ListActionBarName)
                {
                    _ = new ActionBarName(uow)
                    {
                        ActionHappyHours = actionHours,
                        BarName = uow.GetObjectByKey<BarName>(barNameOid)
                    };
                }

                foreach (var groupOid in dto.ListActionGoodsGroup)
                {
                    _ = new ActionGoodsGroup(uow)
                    {
                        ActionHappyHours = actionHours,
                        GoodsGroup = uow.GetObjectByKey<GoodsGroup>(groupOid)
                    };
                }
            }
        }
    }
}
