// Stands in for the core service's database: the seeded tenant (seed.json) and what the app posts,
// kept in memory, with the rules the service applies (cashback balance, today's journals, advice).
using System.Globalization;
using System.IO.Compression;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Xml.Linq;
using TorsaRix.Enums;
using TorsaRix.Helpers;
using TorsaRix.XPO;

namespace CoreService;

/// <summary>
/// The tenant as seed.json holds it. Catalogue rows use TorsaRix's DTOs as they go on the wire.
/// </summary>
public sealed class CoreServiceSeed
{
    public string UserId { get; set; } = "";
    public List<string> PairCodes { get; set; } = [];
    public List<SettingsDTO> Settings { get; set; } = [];
    public List<BaseCatalogDTO> BarName { get; set; } = [];
    public List<BaseCatalogDTO> Expenses { get; set; } = [];
    public List<BaseCatalogDTO> GoodsSyrop { get; set; } = [];
    public List<BaseCatalogDTO> Staff { get; set; } = [];
    public List<BaseCatalogDTO> Supplier { get; set; } = [];
    public List<GoodsGroupDTO> GoodsGroup { get; set; } = [];
    public List<GoodsDTO> Goods { get; set; } = [];
    public List<GoodsPriceDTO> GoodsPrice { get; set; } = [];
    public List<GoodsHelpSeed> GoodsHelp { get; set; } = [];
    public List<ClientsDTO> Clients { get; set; } = [];
    public List<ActionHappyHoursDTO> ActionHappyHours { get; set; } = [];
    public List<ComponentDTO> Components { get; set; } = [];
}

/// <summary>
/// A goods help document given as text; the service serves it as a DOCX file.
/// </summary>
public sealed class GoodsHelpSeed
{
    public int Oid { get; set; }
    public int Goods { get; set; }
    public string? Text { get; set; }
    public string? DateUpdate { get; set; }
}

public sealed record TelegramMessageRecord(DateTime Date, string UserId, string ChatId, string Text);

/// <summary>
/// In-memory state of the service. Every member locks, so requests may run in parallel.
/// </summary>
public sealed class CoreServiceData
{
    public const string DateUpdateFormat = "yyyy-MM-dd HH:mm:ss";

    static readonly JsonSerializerOptions LogJson = new(JsonSerializerOptions.Web) { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    readonly object sync = new();
    readonly string telegramLogPath;
    int nextOid = 1;

    public CoreServiceSeed Seed { get; }
    public List<BaseOperationDTO> Sales { get; } = [];
    public List<BaseOperationDTO> Money { get; } = [];
    public List<DayCloseDTO> DayCloses { get; } = [];
    public List<WorkTimeDTO> WorkTimes { get; } = [];
    public List<ComponentInvoiceOperationDTO> ComponentInvoices { get; } = [];
    public List<TelegramMessageRecord> TelegramMessages { get; } = [];

    public CoreServiceData(CoreServiceSeed seed, string telegramLogPath)
    {
        Seed = seed;
        this.telegramLogPath = telegramLogPath;
    }

    public static CoreServiceSeed LoadSeed(string path) =>
        JsonSerializer.Deserialize<CoreServiceSeed>(File.ReadAllText(path), JsonSerializerOptions.Web)
        ?? throw new InvalidDataException($"Empty seed file {path}");

    public T Locked<T>(Func<T> read)
    {
        lock (sync)
            return read();
    }

    public static DateTime ParseDateUpdate(string? value) =>
        DateTime.ParseExact(value ?? "", DateUpdateFormat, CultureInfo.InvariantCulture);

    static string? NameOf(List<BaseCatalogDTO> list, int? oid) => list.FirstOrDefault(x => x.Oid == oid)?.Name;

    /// <summary>
    /// A price or help document counts as changed when its goods item changed.
    /// </summary>
    public DateTime EffectiveDateUpdate(string? own, int goodsOid)
    {
        var result = ParseDateUpdate(own);
        var goods = Seed.Goods.FirstOrDefault(x => x.Oid == goodsOid);
        if (goods is not null && ParseDateUpdate(goods.DateUpdate) > result)
            result = ParseDateUpdate(goods.DateUpdate);
        return result;
    }

    /// <summary>
    /// A minimal DOCX (content types, package relations, one paragraph per text line) as upper-case hex.
    /// </summary>
    public static string DocxHex(string? text)
    {
        XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        var document = new XDocument(new XElement(w + "document", new XAttribute(XNamespace.Xmlns + "w", w),
            new XElement(w + "body", (text ?? "").Split('\n').Select(line =>
                new XElement(w + "p", new XElement(w + "r", new XElement(w + "t",
                    new XAttribute(XNamespace.Xml + "space", "preserve"), line.TrimEnd('\r'))))))));
        const string types = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>";
        const string rels = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>";

        using var stream = new MemoryStream();
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true))
        {
            foreach (var (name, content) in new[] { ("[Content_Types].xml", types), ("_rels/.rels", rels),
                ("word/document.xml", document.Declaration + document.ToString(SaveOptions.DisableFormatting)) })
            {
                using var writer = new StreamWriter(zip.CreateEntry(name).Open());
                writer.Write(content);
            }
        }
        return Convert.ToHexString(stream.ToArray());
    }

    int CashbackPercent => int.TryParse(Seed.Settings.FirstOrDefault(x => x.SettingName == EnSettingName.CashBackPercent)?.Value,
        out var percent) ? percent : 0;

    /// <summary>
    /// Seed balance plus, for each posted sale of the guest, the app's rule: a sale paid with
    /// cashback writes off its whole subtotal rounded to a unit; any other sale accrues the percent
    /// of its cashback lines (a happy-hour line only when its promotion allows cashback too).
    /// </summary>
    public decimal CashbackBalance(ClientsDTO client)
    {
        lock (sync)
        {
            decimal balance = client.CashBack;
            foreach (var sale in Sales.Where(x => x.ClientsOid == client.Oid))
            {
                var lines = sale.ListGoodsSaleSpecificationDTO ?? [];
                if (sale.IsCashBack)
                    balance += Convert.ToInt32(-lines.Sum(x => x.Price));
                else
                    balance += lines.Where(x => EarnsCashback(x, sale)).Sum(x => x.Price) * CashbackPercent / 100;
            }
            return balance;
        }
    }

    bool EarnsCashback(GoodsSaleSpecificationDTO line, BaseOperationDTO sale)
    {
        var goods = Seed.Goods.FirstOrDefault(x => x.Oid == line.GoodsOid);
        if (goods is null || goods.IsCashback == 0)
            return false;
        if (!line.IsHappyHours)
            return true;
        var promotions = Seed.ActionHappyHours.Where(x => x.IsActive && x.ListActionGoodsGroup.Contains(goods.GoodsGroupOid)
            && x.ListActionBarName.Contains(sale.BarNameOid)).ToList();
        // EnDayOfWeek counts Monday 1 … Sunday 7, All 0.
        var day = sale.Date.DayOfWeek == DayOfWeek.Sunday ? (int)EnDayOfWeek.Sunday : (int)sale.Date.DayOfWeek;
        var promotion = promotions.FirstOrDefault(x => (x.DayOfWeek == EnDayOfWeek.All || (int)x.DayOfWeek == day)
            && sale.Date.TimeOfDay.TotalHours >= x.From && sale.Date.TimeOfDay.TotalHours <= x.To) ?? promotions.FirstOrDefault();
        return promotion?.IsCashBack ?? true;
    }

    /// <summary>
    /// Stores a sale or money operation; one with the same LocalGuid is replaced.
    /// </summary>
    public void AddOperation(List<BaseOperationDTO> list, BaseOperationDTO dto)
    {
        lock (sync)
        {
            if (dto.LocalGuid == Guid.Empty)
                dto.LocalGuid = Guid.NewGuid();
            var existing = list.FindIndex(x => x.LocalGuid == dto.LocalGuid);
            dto.Oid = existing >= 0 ? list[existing].Oid : nextOid++;
            Put(list, existing, dto);
        }
    }

    static void Put<T>(List<T> list, int existing, T item)
    {
        if (existing >= 0)
            list[existing] = item;
        else
            list.Add(item);
    }

    /// <summary>
    /// One close per bar and day; a close left at zeros does not replace real figures.
    /// </summary>
    public void AddDayClose(DayCloseDTO dto)
    {
        lock (sync)
        {
            var existing = DayCloses.FindIndex(x => x.BarNameOid == dto.BarNameOid && x.Date.Date == dto.Date.Date);
            bool zero = dto.SumCash == 0 && dto.SumCard == 0 && dto.CoffeCountA == 0 && dto.CoffeCountADispose == 0;
            if (existing >= 0 && zero)
                return;
            if (dto.LocalGuid == Guid.Empty)
                dto.LocalGuid = existing >= 0 ? DayCloses[existing].LocalGuid : Guid.NewGuid();
            Put(DayCloses, existing, dto);
        }
    }

    /// <summary>
    /// One shift per staff member and day, each with its own guid.
    /// </summary>
    public void AddWorkTime(WorkTimeDTO dto)
    {
        lock (sync)
        {
            var existing = WorkTimes.FindIndex(x => x.StaffOid == dto.StaffOid && x.Date.Date == dto.Date.Date);
            if (dto.LocalGuid == Guid.Empty || WorkTimes.Any(x => x.LocalGuid == dto.LocalGuid && x.StaffOid != dto.StaffOid))
                dto.LocalGuid = existing >= 0 ? WorkTimes[existing].LocalGuid : Guid.NewGuid();
            dto.BarName = NameOf(Seed.BarName, dto.BarNameOid);
            dto.Staff = NameOf(Seed.Staff, dto.StaffOid);
            Put(WorkTimes, existing, dto);
        }
    }

    public bool Remove<T>(List<T> list, Func<T, Guid> guid, Guid localGuid)
    {
        lock (sync)
            return list.RemoveAll(x => guid(x) == localGuid) > 0;
    }

    /// <summary>
    /// Today's money journal of a bar: the money types the app's own journal lists, with the type's
    /// display name and the counterparty's name.
    /// </summary>
    public List<BaseOperationDTO> TodayMoney(int barNameOid)
    {
        var excluded = new[] { EnTypeOperation.MoneyGoodsPlus, EnTypeOperation.SalaryPenalty, EnTypeOperation.SalaryBonus,
            EnTypeOperation.SalaryMoneyLoss, EnTypeOperation.MoneyInputMorning };
        var types = EnumHelper.GetArrayMoneyOperation().Except(excluded).ToHashSet();
        lock (sync)
        {
            return Money.Where(x => x.BarNameOid == barNameOid && x.Date.Date == DateTime.Today && types.Contains(x.TypeOperation))
                .OrderBy(x => x.Date)
                .Select(x => new BaseOperationDTO
                {
                    Oid = x.Oid, Date = x.Date, TypeOperation = x.TypeOperation, BarNameOid = x.BarNameOid,
                    ClientsOid = x.ClientsOid, SupplierOid = x.SupplierOid, StaffOid = x.StaffOid, ExpensesOid = x.ExpensesOid,
                    Sum = x.Sum, Note = x.Note, LocalGuid = x.LocalGuid,
                    TypeOperationString = x.TypeOperation.GetEnumAttribute(typeof(EnTypeOperation)),
                    Contractor = (x.TypeOperation switch
                    {
                        EnTypeOperation.GoodsPayment => NameOf(Seed.Supplier, x.SupplierOid),
                        EnTypeOperation.MoneyExpenses => NameOf(Seed.Expenses, x.ExpensesOid),
                        _ => NameOf(Seed.Staff, x.StaffOid)
                    }) ?? ""
                }).ToList();
        }
    }

    public List<WorkTimeDTO> TodayWorkTimes(int barNameOid)
    {
        lock (sync)
            return WorkTimes.Where(x => x.BarNameOid == barNameOid && x.Date.Date == DateTime.Today).OrderBy(x => x.Date).ToList();
    }

    /// <summary>
    /// Adds a guest by phone: 0 with no error when the phone exists, an error for a phone that is
    /// not 8–15 digits, else the new guest's Oid.
    /// </summary>
    public (int ClientOid, string? ErrorMessage) AddClient(string? phone)
    {
        if (string.IsNullOrEmpty(phone) || phone.Length is < 8 or > 15 || !phone.All(char.IsAsciiDigit))
            return (0, "Неверный номер телефона: нужны 8–15 цифр в формате E.164.");
        lock (sync)
        {
            if (Seed.Clients.Any(x => x.Phone == phone))
                return (0, null);
            var now = DateTime.Now;
            now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
            var client = new ClientsDTO
            {
                Oid = Seed.Clients.Select(x => x.Oid).DefaultIfEmpty(0).Max() + 1,
                IsActive = true, Name = "", Phone = phone, DateCreate = now, DateUpdate = now
            };
            Seed.Clients.Add(client);
            return (client.Oid, null);
        }
    }

    public void RecordTelegram(string userId, string chatId, string text)
    {
        var record = new TelegramMessageRecord(DateTime.Now, userId, chatId, text);
        lock (sync)
        {
            TelegramMessages.Add(record);
            File.AppendAllText(telegramLogPath, JsonSerializer.Serialize(record, LogJson) + Environment.NewLine);
        }
    }

    /// <summary>
    /// Advice for the till: the guest's favourites and one item to offer (the best seller of the
    /// favourite's group that the guest has not had yet); a guest with no sales gets the best sellers.
    /// </summary>
    public string Recommendation(ClientsDTO client)
    {
        lock (sync)
        {
            string GoodsName(int oid) => Seed.Goods.FirstOrDefault(x => x.Oid == oid)?.NameRu ?? $"#{oid}";
            List<(int Oid, int Count)> Top(IEnumerable<BaseOperationDTO> sales) => sales
                .SelectMany(x => x.ListGoodsSaleSpecificationDTO ?? []).GroupBy(x => x.GoodsOid)
                .Select(g => (g.Key, g.Count())).OrderByDescending(x => x.Item2).ThenBy(x => x.Key).ToList();

            var all = Top(Sales);
            if (all.Count == 0)
                all = Seed.Goods.Where(x => x.IsActive && x.IsCashback != 0).Select(x => (x.Oid, 0)).ToList();
            var mine = Top(Sales.Where(x => x.ClientsOid == client.Oid));
            var name = string.IsNullOrWhiteSpace(client.Name) ? client.Phone : client.Name;

            if (mine.Count == 0)
                return $"Гость {name} ещё ничего не покупал: предложите хиты продаж — {string.Join(", ", all.Take(3).Select(x => GoodsName(x.Oid)))}.";

            var favourite = mine[0].Oid;
            var group = Seed.Goods.FirstOrDefault(x => x.Oid == favourite)?.GoodsGroupOid;
            var offer = all.Select(x => x.Oid).Concat(Seed.Goods.Where(x => x.IsActive).Select(x => x.Oid)).Where(x => mine.All(m => m.Oid != x))
                .OrderByDescending(x => Seed.Goods.FirstOrDefault(g => g.Oid == x)?.GoodsGroupOid == group).FirstOrDefault();
            var lines = new List<string>
            {
                offer != 0
                    ? $"Гость {name} любит «{GoodsName(favourite)}»: предложите попробовать «{GoodsName(offer)}»."
                    : $"Гость {name} любит «{GoodsName(favourite)}»: предложите его снова.",
                "Чаще всего берёт: " + string.Join(", ", mine.Take(3).Select(x => $"{GoodsName(x.Oid)} ×{x.Count}")) + ".",
                $"Покупок: {Sales.Count(x => x.ClientsOid == client.Oid)}."
            };
            return string.Join("\n", lines);
        }
    }
}
