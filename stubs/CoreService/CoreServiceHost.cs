// Stands in for the core service's HTTP API: every endpoint GarteZo calls, on loopback, answered
// from CoreServiceData.
using System.Globalization;
using TorsaRix.Models;
using TorsaRix.XPO;

namespace CoreService;

/// <summary>
/// Builds the server without running it, so tests can start it in-process. Settings (command line
/// or CORESERVICE_* environment): urls (default http://127.0.0.1:5080), ApiKey (default
/// garte-dev-key; empty turns the check off), Seed (default seed.json beside the binaries),
/// TelegramLog (default telegram-messages.log in the working directory; dotnet run from the
/// repository root runs this project in its own folder, so there stubs/CoreService/telegram-messages.log).
/// </summary>
public static class CoreServiceHost
{
    public const string DefaultUrls = "http://127.0.0.1:5080";
    public const string DefaultApiKey = "garte-dev-key";

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Configuration.AddEnvironmentVariables("CORESERVICE_");
        builder.Configuration.AddCommandLine(args);
        var config = builder.Configuration;
        builder.WebHost.UseUrls(config["urls"] ?? DefaultUrls);
        // Sales may carry recorded audio as hex.
        builder.WebHost.ConfigureKestrel(o => o.Limits.MaxRequestBodySize = 512L * 1024 * 1024);

        var seedPath = config["Seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
        var data = new CoreServiceData(CoreServiceData.LoadSeed(seedPath), Path.GetFullPath(config["TelegramLog"] ?? "telegram-messages.log"));
        builder.Services.AddSingleton(data);
        var apiKey = config["ApiKey"] ?? DefaultApiKey;

        var app = builder.Build();
        app.Use(async (context, next) =>
        {
            if (apiKey.Length > 0 && context.Request.Path.StartsWithSegments("/api")
                && context.Request.Headers["X-Api-Key"] != apiKey)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                await context.Response.WriteAsync("Invalid or missing X-Api-Key.");
                return;
            }
            await next();
        });
        Map(app, data);
        return app;
    }

    static void Map(WebApplication app, CoreServiceData data)
    {
        var seed = data.Seed;
        IResult? Deny(string? userId) => userId == seed.UserId ? null : Results.Text("Unknown userId.", statusCode: StatusCodes.Status403Forbidden);
        IResult Bad(string text) => Results.Text(text, statusCode: StatusCodes.Status400BadRequest);
        IResult NotFound(string text) => Results.Text(text, statusCode: StatusCodes.Status404NotFound);
        IResult Plain(string text) => Results.Text(text, "text/plain; charset=utf-8");

        // Import filter: rows changed strictly after dateUpdate (absent = everything).
        bool TrySince(string? dateUpdate, out DateTime since)
        {
            since = DateTime.MinValue;
            return string.IsNullOrEmpty(dateUpdate) || DateTime.TryParse(dateUpdate, CultureInfo.InvariantCulture, DateTimeStyles.None, out since);
        }
        IResult Import<T>(string? userId, string? dateUpdate, Func<DateTime, IEnumerable<T>> rows)
        {
            if (Deny(userId) is { } denied)
                return denied;
            if (!TrySince(dateUpdate, out var since))
                return Bad("dateUpdate is not a date.");
            return Results.Json(data.Locked(() => rows(since).ToList()));
        }
        string Stamp(DateTime value) => value.ToString(CoreServiceData.DateUpdateFormat, CultureInfo.InvariantCulture);

        // A seeded code gives the tenant; the code is compared without spaces and dashes.
        app.MapPost("/api/device/pair/claim", (PairClaimRequest request) =>
        {
            var code = new string((request.Code ?? "").Where(c => !char.IsWhiteSpace(c) && c != '-').ToArray());
            if (!seed.PairCodes.Any(x => string.Equals(x, code, StringComparison.OrdinalIgnoreCase)))
                return Results.Json(new DevicePairClaimResult { Error = "Код подключения не найден." }, statusCode: 404);
            app.Logger.LogInformation("Device \"{Device}\" paired with code {Code}", request.DeviceName, code);
            return Results.Json(new DevicePairClaimResult { Success = true, UserId = seed.UserId });
        });

        // The tenant's global settings.
        app.MapGet("/api/settings/list", (string? userId) => Deny(userId) ?? Results.Json(seed.Settings));

        // Catalogue imports.
        app.MapGet("/api/import/basecatalog", (string? table, string? dateUpdate, string? userId) =>
        {
            List<BaseCatalogDTO>? list = table switch
            {
                "BarName" => seed.BarName, "Expenses" => seed.Expenses, "GoodsSyrop" => seed.GoodsSyrop,
                "Staff" => seed.Staff, "Supplier" => seed.Supplier, _ => null
            };
            return list is null ? Bad("Unknown table.")
                : Import(userId, dateUpdate, since => list.Where(x => CoreServiceData.ParseDateUpdate(x.DateUpdate) > since));
        });
        app.MapGet("/api/import/clients", (string? dateUpdate, string? userId) =>
            Import(userId, dateUpdate, since => seed.Clients.Where(x => x.DateUpdate > since)));
        app.MapGet("/api/import/goodsgroup", (string? dateUpdate, string? userId) =>
            Import(userId, dateUpdate, since => seed.GoodsGroup.Where(x => CoreServiceData.ParseDateUpdate(x.DateUpdate) > since)));
        app.MapGet("/api/import/goods", (string? dateUpdate, string? userId) =>
            Import(userId, dateUpdate, since => seed.Goods.Where(x => CoreServiceData.ParseDateUpdate(x.DateUpdate) > since)
                .Select(x => new GoodsDTO
                {
                    Oid = x.Oid, Name = x.Name, GoodsGroupOid = x.GoodsGroupOid, IsActive = x.IsActive, NameRu = x.NameRu,
                    IsCashback = x.IsCashback, DateUpdate = x.DateUpdate,
                    GoodsGroupName = seed.GoodsGroup.FirstOrDefault(g => g.Oid == x.GoodsGroupOid)?.Name
                })));
        app.MapGet("/api/import/goodsprice", (string? dateUpdate, string? userId, int? barNameOid) =>
            barNameOid is null ? Bad("barNameOid is required.")
            : Import(userId, dateUpdate, since => seed.GoodsPrice.Where(x => x.BarName == barNameOid)
                .Select(x => (Row: x, Date: data.EffectiveDateUpdate(x.DateUpdate, x.Goods))).Where(x => x.Date > since)
                .Select(x => new GoodsPriceDTO
                {
                    Oid = x.Row.Oid, BarName = x.Row.BarName, Goods = x.Row.Goods, Price = x.Row.Price, DateUpdate = Stamp(x.Date),
                    GoodsName = seed.Goods.FirstOrDefault(g => g.Oid == x.Row.Goods)?.Name
                })));
        app.MapGet("/api/import/goodsimage", (string? dateUpdate, string? userId) =>
            Import(userId, dateUpdate, since => seed.GoodsHelp
                .Select(x => (Row: x, Date: data.EffectiveDateUpdate(x.DateUpdate, x.Goods))).Where(x => x.Date > since)
                .Select(x => new GoodsImageDTO { Oid = x.Row.Oid, Goods = x.Row.Goods, Hex = CoreServiceData.DocxHex(x.Row.Text), DateUpdate = Stamp(x.Date) })));
        app.MapGet("/api/import/actionhappyhours", (string? userId) => Import(userId, null, _ => seed.ActionHappyHours));

        // Exports. A valid record is kept and answered 200.
        bool KnownBar(int oid) => seed.BarName.Any(x => x.Oid == oid);
        IResult Store<T>(string? userId, T? dto, Func<T, bool> valid, string required, Action<T> add) where T : class
        {
            if (Deny(userId) is { } denied)
                return denied;
            if (dto is null || !valid(dto))
                return Bad(required);
            add(dto);
            return Results.Ok();
        }
        app.MapPost("/api/sale/add", (BaseOperationRequest request) => Store(request.UserId, request.BaseOperationDTO,
            x => KnownBar(x.BarNameOid), "A sale for a known bar is required.", x => data.AddOperation(data.Sales, x)));
        app.MapPost("/api/money/add", (BaseOperationRequest request) => Store(request.UserId, request.BaseOperationDTO,
            x => KnownBar(x.BarNameOid), "A money operation for a known bar is required.", x => data.AddOperation(data.Money, x)));
        app.MapPost("/api/dayclose/add", (DayCloseRequest request) => Store(request.UserId, request.DayCloseDTO,
            x => KnownBar(x.BarNameOid), "A day close for a known bar is required.", data.AddDayClose));
        app.MapPost("/api/worktime/add", (WorkTimeRequest request) => Store(request.UserId, request.WorkTimeDTO,
            x => KnownBar(x.BarNameOid) && seed.Staff.Any(s => s.Oid == x.StaffOid), "A shift of known staff at a known bar is required.", data.AddWorkTime));

        // Today's journals and removal by LocalGuid.
        app.MapGet("/api/money/list", (int barNameOid, string? userId) => Deny(userId) ?? Results.Json(data.TodayMoney(barNameOid)));
        app.MapDelete("/api/money/remove/{localGuid:guid}", (Guid localGuid, string? userId) =>
            Deny(userId) ?? (data.Remove(data.Money, x => x.LocalGuid, localGuid) ? Results.Ok() : NotFound("No such operation.")));
        app.MapGet("/api/worktime/list", (int barNameOid, string? userId) => Deny(userId) ?? Results.Json(data.TodayWorkTimes(barNameOid)));
        app.MapDelete("/api/worktime/remove/{localGuid:guid}", (Guid localGuid, string? userId) =>
            Deny(userId) ?? (data.Remove(data.WorkTimes, x => x.LocalGuid, localGuid) ? Results.Ok() : NotFound("No such shift.")));

        // Components and goods receipts.
        app.MapGet("/api/components/get", (string? userId) => Deny(userId) ?? Results.Json(
            seed.Components.OrderBy(x => x.Name).Select(x => new ComponentDTO { Oid = x.Oid, ComponentGroupOid = x.ComponentGroupOid, Name = x.Name })));
        app.MapPost("/api/components/save", (ComponentInvoiceOperationDTO request) => Store(request.UserId, request,
            x => KnownBar(x.BarNameOid) && x.ListComponentDTO is { Count: > 0 } lines && lines.All(l => seed.Components.Any(c => c.Oid == l.Oid)),
            "A receipt of known components for a known bar is required.", x => data.Locked(() => { data.ComponentInvoices.Add(x); return 0; })));

        // Plain text advice for the guest.
        app.MapGet("/api/ai/recommendation", (int clientsOid, string? userId) =>
            Deny(userId) ?? (data.Locked(() => seed.Clients.FirstOrDefault(x => x.Oid == clientsOid)) is { } client
                ? Plain(data.Recommendation(client)) : NotFound("Гость не найден.")));

        // Guests.
        app.MapPost("/api/clients/add", (ClientsRequest request) =>
        {
            if (Deny(request.UserId) is { } denied)
                return denied;
            var (clientOid, errorMessage) = data.AddClient(request.Phone);
            return Results.Json(new { clientOid, errorMessage }, statusCode: errorMessage is null ? 200 : 400);
        });
        app.MapGet("/api/clients/cashback", (string? phone, string? userId) =>
            Deny(userId) ?? (data.Locked(() => seed.Clients.FirstOrDefault(x => x.Phone == phone)) is { } client
                ? Results.Json(data.CashbackBalance(client)) : NotFound("Гость не найден.")));
        app.MapPost("/api/clients/pushcode", (ClientsRequest request) =>
        {
            if (Deny(request.UserId) is { } denied)
                return denied;
            var client = data.Locked(() => seed.Clients.FirstOrDefault(x => x.Oid == request.Oid));
            if (client is null)
                return NotFound("Гость не найден.");
            data.Locked(() => client.PushCode = request.PushCode);
            return Results.NoContent();
        });

        // Telegram messages are recorded (log file and memory), not sent.
        app.MapPost("/api/telegram/send", (TelegramMessageRequest request) =>
        {
            if (Deny(request.UserId) is { } denied)
                return denied;
            if (string.IsNullOrWhiteSpace(request.ChatId) || string.IsNullOrEmpty(request.Text))
                return Bad("ChatId and Text are required.");
            data.RecordTelegram(request.UserId!, request.ChatId, request.Text);
            return Results.Ok();
        });

        // Inspection for runs and tests: what has arrived.
        app.MapGet("/api/telegram/messages", (string? userId) => Deny(userId) ?? Results.Json(data.Locked(() => data.TelegramMessages.ToList())));
        app.MapGet("/api/sale/list", (string? userId) => Deny(userId) ?? Results.Json(data.Locked(() => data.Sales.ToList())));
        app.MapGet("/api/dayclose/list", (string? userId) => Deny(userId) ?? Results.Json(data.Locked(() => data.DayCloses.ToList())));
        app.MapGet("/api/components/receipts", (string? userId) => Deny(userId) ?? Results.Json(data.Locked(() => data.ComponentInvoices.ToList())));
    }

    /// <summary>
    /// Body of the pairing claim.
    /// </summary>
    public sealed record PairClaimRequest(string? Code, string? DeviceName);
}
