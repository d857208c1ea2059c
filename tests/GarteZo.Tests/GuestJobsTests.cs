using Bunit;
using CoreService;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using TorsaRix.XPO;

namespace GarteZo.Tests;

/// <summary>
/// Finding and adding guests, the discount, and paying with cashback after the Telegram
/// code, through PGoodsSale with the app's services and the core-service stand-in.
/// </summary>
[Collection("App")]
public sealed class GuestJobsTests(AppFixture app)
{
    /// <summary>
    /// The seed guest with oid 1 and a cashback balance of 120.
    /// </summary>
    const string Maria = "380671234567";

    /// <summary>A fresh server (its seed balances) and a freshly imported work point 1.</summary>
    async Task<SalePage> OpenAsync()
    {
        await app.RestartCoreAsync();
        await app.PrepareAsync(1);
        return new SalePage(app);
    }

    CoreServiceData Data => app.CoreData;

    static void Find(SalePage page, string phone)
    {
        page.Settle();
        page.Cut.Find(".phone-input input").Change(phone);
        page.Cut.Find("button:has(.ph-magnifying-glass)").Click();
    }

    /// <summary>Finds a known guest and waits until the recommendation, the last thing loaded, is shown.</summary>
    static void FindGuest(SalePage page, string phone)
    {
        Find(page, phone);
        page.Cut.WaitForAssertion(() => Assert.StartsWith("Гость", page.Cut.Find(".ai-inline-preview").TextContent), SalePage.Wait);
        page.Settle();
    }

    static string Balance(SalePage page) => page.Cut.Find(".cashback-inline").TextContent;

    [Fact]
    public async Task FindGuestByPhone()
    {
        using var page = await OpenAsync();
        FindGuest(page, Maria);
        Assert.Equal("Кэшбэк: 120", Balance(page));
        Assert.StartsWith("Гость Мария", page.Cut.Find(".ai-inline-preview").TextContent);
        // The recommendation panel stays collapsed until its row is clicked.
        Assert.Empty(page.Cut.FindAll(".ai-inline-expanded"));
        page.Cut.Find(".ai-inline-panel-row").Click();
        page.Cut.WaitForAssertion(() => Assert.Single(page.Cut.FindAll(".ai-inline-expanded")));

        // Editing the phone drops the found guest, clearing the balance and the recommendation
        // before any search.
        page.Cut.Find(".phone-input input").Change(Maria + "0");
        Assert.Equal("Кэшбэк: ", Balance(page));
        Assert.Contains("Рекомендаций нет", page.Cut.Find(".ai-inline-panel").TextContent);
        page.Cut.Find("button:has(.ph-magnifying-glass)").Click();
        page.Answer("Гость не найден.", "OK");

        // An empty phone is not searched: no message box appears and no balance is shown.
        Find(page, "");
        Assert.DoesNotContain("dxs-messagebox", page.Dialogs.Markup);
        Assert.Equal("Кэшбэк: ", Balance(page));
    }

    [Fact]
    public async Task AddGuestCreatesNewOrFindsExistingPhone()
    {
        using var page = await OpenAsync();
        void Add(string? dial, string phone)
        {
            page.Cut.Find(".client-buttons button:has(.ph-user-plus)").Click();
            if (dial != null)
                page.Cut.Find(".phone-country-combo select").Change(dial == "" ? "-1"
                    : page.Cut.FindAll(".phone-country-combo option").First(o => o.TextContent.EndsWith(dial)).GetAttribute("value"));
            page.Cut.Find(".dxs-popup .dxs-textbox input").Change(phone);
            page.Button("Добавить").Click();
        }

        Add(null, "12");
        page.Answer("Номер телефона не распознан.", "OK");
        // The value -1 is the empty country choice, which must be refused.
        Add("", "12");
        page.Answer("Выберите страну.", "OK");
        // "+7" with "8 912 345-67-89" is stored as 79123456789: spaces and dashes go, and the code
        // takes the place of the leading 8.
        Add("+7", "8 912 345-67-89");
        page.Cut.WaitForAssertion(() => Assert.Empty(page.Cut.FindAll(".dxs-popup")), SalePage.Wait);
        var added = Data.Locked(() => Data.Seed.Clients.Single(x => x.Phone == "79123456789"));
        // The new guest has the same oid on the server and in the local database.
        Assert.Equal(added.Oid, SalePage.Local(uow => uow.FindObject<Clients>(CriteriaOperator.Parse("Phone == ?", "79123456789"))!.Oid));
        page.Add("Лате");
        page.Checkout.Click();
        await SalePage.EventuallyAsync(() => Assert.Equal(added.Oid, Assert.Single(SalePage.ServerSales(app)).ClientsOid));

        // "+380" with "067 123 45 67" gives 380671234567, the seed guest's phone, so no second
        // guest is made and the seed balance is shown.
        Add("+380", "067 123 45 67");
        page.Cut.WaitForAssertion(() => Assert.Empty(page.Cut.FindAll(".dxs-popup")), SalePage.Wait);
        Assert.Equal("Кэшбэк: 120", Balance(page));
        Assert.Single(Data.Locked(() => Data.Seed.Clients.Where(x => x.Phone == Maria).ToList()));
    }

    [Fact]
    public async Task GuestWithDiscountPaysTheRoundedDiscountedTotal()
    {
        using var page = await OpenAsync();
        FindGuest(page, "79161234567");
        page.Add("Капучино");
        page.Add("Лате");
        page.Add("Еспресо");
        Assert.Equal("190", page.Total);
        page.Cut.Find(".sale-bottom-row input").Input("200");
        page.Cut.Find(".sale-bottom-row input").KeyUp();
        // 29 change from 200 means 171 is charged, not the listed 190.
        Assert.Equal("29", page.Change);
        Assert.NotNull(page.Cut.Find(".payment-checkbox-item-new-line input").GetAttribute("disabled"));
        page.Checkout.Click();
        await SalePage.EventuallyAsync(() => Assert.Equal((171m, (int?)2), (SalePage.ServerSales(app).Single().Sum, SalePage.ServerSales(app)[0].ClientsOid)));

        // The guest found after the goods were added, paying by card.
        page.Add("Капучино");
        page.Add("Лате");
        page.Add("Еспресо");
        // The discount also applies when the guest is found after the goods are already in the
        // cart.
        FindGuest(page, "79161234567");
        page.Cut.Find(".payment-checkbox input").Change(true);
        page.Checkout.Click();
        await SalePage.EventuallyAsync(() => Assert.Equal((171m, true), (SalePage.ServerSales(app)[1].Sum, SalePage.ServerSales(app)[1].IsCard)));
    }

    [Fact]
    public async Task CashbackCheckoutNeedsTheTelegramCode()
    {
        using var page = await OpenAsync();
        FindGuest(page, Maria);
        Assert.Equal("Кэшбэк: 120", Balance(page));
        page.Add("Капучино");
        page.Cut.Find(".payment-checkbox-item-new-line input").Change(true);
        // Retried until the button appears after the tick.
        page.Cut.WaitForAssertion(() => page.Button("Отправить код").Click());
        await SalePage.EventuallyAsync(() => Assert.Single(Data.Locked(() => Data.TelegramMessages.ToList())));
        var message = Data.TelegramMessages[0];
        // A four-digit code goes to the seed guest's chat and is kept as that guest's PushCode.
        Assert.Equal(("123456789", 4), (message.ChatId, message.Text.Length));
        Assert.Equal(int.Parse(message.Text), Data.Locked(() => Data.Seed.Clients[0].PushCode));
        var checkout = () => page.Cut.Find(".sms-modal-footer .btn-sale-primary");

        var code = page.Cut.WaitForElement(".sms-code-input-modal input", SalePage.Wait);
        // Any code but the one sent: 1001 when 1000 was sent.
        code.Input(message.Text == "1000" ? "1001" : "1000");
        code.KeyUp();
        Assert.NotNull(checkout().GetAttribute("disabled"));
        code.Input(message.Text);
        code.KeyUp();
        page.Cut.WaitForAssertion(() => Assert.Null(checkout().GetAttribute("disabled")));
        checkout().Click();

        await SalePage.EventuallyAsync(() => Assert.Single(SalePage.ServerSales(app)));
        var sale = SalePage.ServerSales(app)[0];
        // Paid fully by cashback, so the money sum is 0.
        Assert.Equal((0m, true, (int?)1), (sale.Sum, sale.IsCashBack, sale.ClientsOid));
        // The code is cleared once it has been used.
        await SalePage.EventuallyAsync(() => Assert.Equal(0, Data.Locked(() => Data.Seed.Clients[0].PushCode)));
        // 120 before and 50 after: the sale's 70 is taken off the balance.
        Assert.Equal(50m, Data.Locked(() => Data.CashbackBalance(Data.Seed.Clients[0])));
    }

    [Fact]
    public async Task CashbackIsOfferedOnlyWhenTheBalanceCoversTheSaleAndAGuestWithoutChatGetsNoCode()
    {
        using var page = await OpenAsync();
        // Without a DeviceID in the local copy, this guest has no chat to send the code to.
        SalePage.Local(uow => uow.ExecuteNonQuery("UPDATE Clients SET DeviceID = NULL WHERE Oid = 1"));
        bool Offered() => page.Cut.Find(".payment-checkbox-item-new-line input").GetAttribute("disabled") == null;
        page.Add("Капучино");
        // With no guest there is no balance to pay from.
        Assert.False(Offered());
        FindGuest(page, Maria);
        Assert.True(Offered());
        page.Add("Чізкейк");
        // The second good takes the total above the balance of 120.
        Assert.False(Offered());
        page.Cut.FindAll(".cart-card-icon-wrap")[1].Click();
        page.Answer("Удалить позицию из чека?", "Да");
        page.Cut.WaitForAssertion(() => Assert.True(Offered()));

        page.Cut.Find(".payment-checkbox-item-new-line input").Change(true);
        page.Cut.WaitForAssertion(() => page.Button("Отправить код").Click());
        // With no chat, no code popup opens and no message is sent.
        Assert.Empty(page.Cut.FindAll(".sms-code-input-modal"));
        Assert.Empty(Data.Locked(() => Data.TelegramMessages.ToList()));
        page.Button("Отмена").Click();
        Assert.Empty(page.Cut.FindAll(".dxs-popup"));
        // Cancel also unticks the cashback box.
        Assert.Null(page.Cut.Find(".payment-checkbox-item-new-line input").GetAttribute("checked"));

        // Ticked when the balance does not cover the sale: refused, and the full total is due.
        page.Add("Чізкейк");
        page.Cut.Find(".payment-checkbox-item-new-line input").Change(true);
        page.Answer("Кэшбэк", "OK");
        // After the refusal the sale is a normal one at the full 190, not paid by cashback.
        page.Checkout.Click();
        await SalePage.EventuallyAsync(() => Assert.Equal((190m, false), (SalePage.ServerSales(app).Single().Sum, SalePage.ServerSales(app)[0].IsCashBack)));
    }

    [Fact]
    public async Task NormalSaleAccruesCashbackOnCashbackGoodsAtThePercent()
    {
        using var page = await OpenAsync();
        // The server is down, so the accrual is read from the local CashBack rows; the phone is
        // typed but not searched.
        await app.StopCoreAsync();
        try
        {
            page.Cut.Find(".phone-input input").Change(Maria);
            page.Add("Капучино");
            page.Add("Раф ванільний");
            page.Add("Круасан");
            page.Checkout.Click();
            page.Cut.WaitForAssertion(() => Assert.Empty(page.Cart), SalePage.Wait);
            var (client, sum) = SalePage.Local(uow => uow.Query<CashBack>().ToList().Select(x => (x.Clients.Oid, x.Sum)).Single());
            // (70 + 55) × 5 / 100 = 6.25; the third good adds nothing.
            Assert.Equal((1, (70m + 55m) * 5 / 100), (client, sum));
        }
        finally
        {
            await app.StartCoreAsync();
        }
    }
}
