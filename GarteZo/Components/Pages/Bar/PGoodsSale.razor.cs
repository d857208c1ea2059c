using GarteZo.Helpers;
using GarteZo.Models;
using GarteZo.Services;
using TorsaRix.Enums;
using TorsaRix.Helpers;
using TorsaRix.Models;
using TorsaRix.XPO;
using DevExpress.Blazor;
using DevExpress.Blazor.RichEdit;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Localization;
using Microsoft.Maui.Devices;
using GarteZo.Localization;
using System.Net.Http;
using System.Security.Cryptography;
using PhoneNumbers;

namespace GarteZo.Components.Pages.Bar
{
    [Route("/bar/pgoodssale")]
    public partial class PGoodsSale : ComponentBase, IDisposable
    {
        private const int SMS_CODE_MIN = 1000;
        private const int SMS_CODE_MAX = 9999;
        private const int SMS_CODE_LENGTH = 4;
        private UnitOfWork? uow;
        private DxRichEdit dxRichEdit;
        private DxToast? dxToast;
        private bool isHelpShow = false;
        private string toastTitle = String.Empty;
        private List<EuropeCisCountryItem> countryList = [];
        private List<GoodsSaleModel> lstGoodsSaleModel = [];
        private IEnumerable<GoodsGroup>? xpqGoodsGroup;
        private IEnumerable<GoodsPrice>? xpqGoodsBase;
        private IOrderedEnumerable<GoodsPrice>? xpqGoods;
        private IEnumerable<GoodsSyrop>? xpqGoodsSyrop;
        private BarName? currentBarName;
        private static readonly IReadOnlyList<int> SugarLevelOptions =
            Enumerable.Range(0, 6).ToList();
        private Goods? selectedGoods;
        private GoodsSaleModel? goodsSaleModel;
        private bool isDiscountSystemEnable = true;
        private bool isCard;
        private decimal? sumCashBack;
        private int cashbackPercent;
        private bool isCashBack = false;
        private int codeSMS = 0;
        private bool isSMSFieldVisible;
        private int? requestSMS;
        private bool isCashbackCodeVerified;
        private string countryCode;
        private bool isAiRecommendationsExpanded = false;
        private string aiResponse = null;

        private bool isAddClientPopupVisible;
        private bool isSmsModalVisible;
        private bool isSaleOperationInProgress;

        [Inject]
        private IDialogService dialogService { get; set; }
        [Inject]
        private IStringLocalizer<Strings> localizer { get; set; }
        [Inject]
        private ISaleAudioRecorder saleAudioRecorder { get; set; }

        private decimal subTotalAmount;
        private decimal discountedAmount;
        private decimal? receivedAmount;
        private decimal changeAmount;
        private bool isUSBPrinter;
        private int recieptID;
        private string? _goodsNameSearch;
        private string? _phone;
        private Clients? _clients;

        private string? goodsNameSearch
        {
            get => _goodsNameSearch;
            set
            {
                if (_goodsNameSearch == value) return;
                _goodsNameSearch = value;
                ApplyGoodsFilter();
                StateHasChanged();
            }
        }

        private string phone
        {
            get => _phone;
            set
            {
                var newValue = string.IsNullOrWhiteSpace(value) ? null : value;
                if (_phone == newValue) return;
                // Editing the phone after a client was found drops that client and all cashback
                // and recommendation state, so a sale cannot go to a stale client.
                if (_clients != null) ClearClientContext();
                _phone = newValue;
            }
        }

        private Clients? clients
        {
            get => _clients;
            set
            {
                // Setting null always clears client context, even if no client was set. ClearPage
                // and FindByPhone rely on this.
                if (value is null)
                {
                    ClearClientContext();
                    return;
                }
                if (_clients == value) return;
                _clients = value;
                // The client's discount applies to the goods already in the cart as well.
                CalculateAllAmount();
            }
        }
        private string AiPreviewLine
        {
            get
            {
                if (string.IsNullOrEmpty(aiResponse))
                {
                    return string.Empty;
                }
                // The preview shows the first non-empty line, cut to 160 characters with an
                // ellipsis appended.
                var lines = aiResponse.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries);
                var first = lines.Length > 0 ? lines[0].Trim() : aiResponse.Trim();

                return first.Length > 160
                    ? first[..160].TrimEnd() + "…"
                    : first;
            }
        }
        // ── Производные состояния для шаблона ───────────────────────────────
        private bool HasClient => clients is not null;
        private bool HasGoods => lstGoodsSaleModel.Any();
        private decimal? ClientCashback => sumCashBack;
        private bool ClientHasDiscount => (clients?.Discount ?? 0) > 0;

        // Кэшбэк доступен только когда: есть клиент, есть товары, нет скидки,
        // и накопленный кэшбэк >= суммы чека
        private bool CanUseCashback => HasClient
            && HasGoods
            && !ClientHasDiscount
            && ClientCashback is > 0 and var c
            && c >= subTotalAmount;

        private bool ShowCashbackSmsButton => isCashBack && !isCashbackCodeVerified;

        /// <summary>Продажа: в режиме кэшбэка — только после верного кода из SMS.</summary>
        private bool AllowSaleWhenCashback => !isCashBack || isCashbackCodeVerified;

        public void Dispose()
        {
            // Dispose is synchronous, so cancellation is awaited by blocking before the unit of
            // work is released.
            saleAudioRecorder?.CancelAsync().GetAwaiter().GetResult();
            uow?.Dispose();
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // This page owns the unit of work for its lifetime. Catalogue objects and clients come
            // from it.
            uow = ConnectionHelper.GetLocalUnitOfWork();
            recieptID = DateTime.Now.Day;
            LoadGoodsCatalogCollections();
            // The USB printer setting applies only on Windows. Other platforms always print over
            // Bluetooth.
            isUSBPrinter = DeviceInfo.Platform == DevicePlatform.WinUI ? CommonAppHelper.IsUSBPrinter : default;
            cashbackPercent = CommonAppHelper.CashbackPercent;
            // A cashback percent of zero hides the phone, recommendations and cashback controls
            // entirely.
            isDiscountSystemEnable = cashbackPercent > 0;
            countryList = CommonAppHelper.GetCountryList();
            // Defaults the country to RU when present, otherwise the first in the list, or null
            // for an empty list.
            if (string.IsNullOrEmpty(countryCode))
                countryCode = countryList.FirstOrDefault(c => string.Equals(c.Code, "RU", StringComparison.OrdinalIgnoreCase))?.Code
                              ?? countryList.FirstOrDefault()?.Code;
        }

        private void LoadGoodsCatalogCollections()
        {
            // Without a unit of work or a current bar, the catalogue collections stay null and
            // filtering is skipped.
            if (uow is null) return;
            currentBarName = CommonAppHelper.GetCurrentBarName(uow);
            if (currentBarName is null) return;

            xpqGoodsSyrop = uow.Query<GoodsSyrop>()
                .Where(x => x.IsActive).ToList()
                .OrderBy(x => x.Name);
            // Prices are loaded into memory and filtered to active goods of the current bar, so
            // later filters work on this list without queries.
            xpqGoodsBase = uow.Query<GoodsPrice>().ToList()
                .Where(x => x.Goods.IsActive && x.BarName.Oid == currentBarName.Oid);
            xpqGoods = xpqGoodsBase.OrderBy(x => x.Goods.GoodsGroup.Name).ThenBy(x => x.Goods.Name);
            // Groups are derived from the loaded prices, so only groups with sellable goods
            // appear.
            xpqGoodsGroup = xpqGoods.Select(x => x.Goods.GoodsGroup).Distinct().ToList().OrderBy(x => x.Name);
            ApplyGoodsFilter();
        }

        private void ResetCashbackConfirmation()
        {
            isCashbackCodeVerified = false;
            isSMSFieldVisible = false;
            codeSMS = 0;
            requestSMS = null;
        }

        private async Task SyncCashbackStateAsync(bool showWarning = true)
        {
            if (!isCashBack)
            {
                ResetCashbackConfirmation();
                return;
            }

            // Cashback mode cannot survive a cart or client change that breaks CanUseCashback: it
            // is switched off, with an optional message.
            if (!CanUseCashback)
            {
                isCashBack = false;
                CalculateAllAmount();
                ResetCashbackConfirmation();
                if (showWarning)
                    await CommonAppHelper.MessageBoxInfo(
                        dialogService,
                        localizer["Sale_ErrCashbackMustCoverFull"].Value);
                return;
            }

            // Even when cashback stays valid, confirmation is reset, so any change to the cart or
            // client requires a new code.
            ResetCashbackConfirmation();
        }

        private async Task AddGoodsToGoodsSpecification(GoodsPrice goodsPrice)
        {
            // Recording starts with the first item of a sale. It is cancelled when the cart is
            // emptied or cleared, and stopped on checkout.
            if (CommonAppHelper.IsUseAudioAudit && lstGoodsSaleModel.Count == 0)
            {
                await saleAudioRecorder.TryStartAsync();
            }

            decimal price = goodsPrice.Price;
            bool isCashBackItem = goodsPrice.Goods.IsCashBack;
            // Only the time of day is kept. For example, 14:30:00 gives TotalHours 14.5, which is
            // compared against the promotion's From and To.
            var timeOfDay = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
            var currentTotalHours = timeOfDay.TotalHours;
            bool isHappyHourItem = false;

            if (CommonAppHelper.IsHappyHoursEnabled)
            {
                // Only one matching promotion is used. The goods group and this bar must both be
                // linked to it, or the full price stays.
                var criteria = CriteriaOperator.Parse("DayOfWeek == ? AND ? between (From, To) AND IsActive = 1",
                DateTime.Now.DayOfWeek == DayOfWeek.Sunday ? (int)EnDayOfWeek.Sunday : (int)DateTime.Now.DayOfWeek, currentTotalHours);
                var actionHappyHours = uow.FindObject<ActionHappyHours>(criteria);
                if (actionHappyHours is not null &&
                    actionHappyHours.XPCGoodsGroup.Any(x => x.GoodsGroup.Oid == goodsPrice.Goods.GoodsGroup.Oid) &&
                    actionHappyHours.XPCActionBarName.Any(x => x.BarName.Oid == CommonAppHelper.BarNameOid))
                {
                    // The discount is rounded to a whole unit by Convert.ToInt32, which rounds
                    // halves to even. With price 250 and discount 15, 37.5 becomes 38, so the
                    // price is 212.
                    price = goodsPrice.Price - Convert.ToInt32(goodsPrice.Price * actionHappyHours.Discount / 100);
                    // A happy-hour item earns cashback only if both the goods and the active
                    // promotion allow it.
                    isCashBackItem = goodsPrice.Goods.IsCashBack && actionHappyHours.IsCashBack;
                    isHappyHourItem = true;
                }
            }

            var goodsModel = new GoodsSaleModel(Guid.NewGuid(), goodsPrice.Goods.Oid, goodsPrice.Goods.Name, price,
            0, null, isCashBackItem, isHappyHourItem);
            lstGoodsSaleModel.Add(goodsModel);
            CalculateAllAmount();
            await SyncCashbackStateAsync(showWarning: false);
        }

        private async Task OnPopupHelpShown()
        {
            if (dxRichEdit == null) return;
            await dxRichEdit.LoadDocumentAsync(selectedGoods.GoodsImage.Image, DocumentFormat.OpenXml);
        }

        private void ClearClientContext()
        {
            _clients = null;
            ApplyClientClearedState();
        }

        private async Task OnPhoneTextChanged(string text)
        {
            // Captured before the phone setter runs, because the setter may clear the client.
            var hadClient = _clients is not null;
            phone = text;
            if (hadClient)
                await SyncCashbackStateAsync(showWarning: false);
        }

        private async Task FindByPhone()
        {
            clients = null;
            // An empty phone simply clears the client. A lookup needs exactly one exact match,
            // otherwise not-found is shown.
            if (!string.IsNullOrWhiteSpace(phone))
            {
                var xpcClients = new XPCollection<Clients>(uow, CriteriaOperator.FromLambda<Clients>(y => y.Phone == phone));
                if (xpcClients.Count == 1)
                {
                    clients = xpcClients.FirstOrDefault();
                    // Loads the cashback balance and recommendations for the found client.
                    await LoadCashbackAndAiRecommendation(clients.Oid);
                }
                else
                {
                    await CommonAppHelper.MessageBoxInfo(dialogService, localizer["Sale_ErrGuestNotFound"].Value);
                }
            }
            await SyncCashbackStateAsync(showWarning: false);
        }

        private void CalculateAllAmount()
        {
            subTotalAmount = lstGoodsSaleModel.Sum(x => x.Price);
            // In cashback mode the amount due is zero, because the stored cashback pays the whole
            // subtotal. Otherwise the client's percentage discount applies, rounded to whole
            // units. For example, subtotal 450 with discount 10 gives 405.
            discountedAmount = isCashBack ? decimal.Zero :
            clients is null ? subTotalAmount : Math.Round(subTotalAmount * (1 - (decimal)clients.Discount / 100), 0);
            // Change never goes negative. With nothing received, receivedAmount counts as 0.
            changeAmount = Math.Max(decimal.Zero, receivedAmount.GetValueOrDefault() - discountedAmount);
        }

        private async Task CreateSaleOperation()
        {
            // recieptID starts at the day of the month and is incremented on every call to number
            // receipts.
            recieptID++;
            RecieptModel recieptModel = null;

            // Guards against a second checkout while a sale is being saved, for example a double
            // tap or the SMS popup button.
            if (isSaleOperationInProgress) return;
            isSaleOperationInProgress = true;

            Exception innerException = default;
            try
            {
                // Fallback lookup uses a substring match on the typed phone and attaches a client
                // only when exactly one matches.
                if (clients is null && !string.IsNullOrWhiteSpace(phone))
                {
                    var clientCollection = new XPCollection<Clients>(uow, new FunctionOperator(FunctionOperatorType.Contains,
                    new OperandProperty("Phone"), new OperandValue(phone)));
                    if (clientCollection.Count == 1)
                        clients = clientCollection.FirstOrDefault();
                }

                if (lstGoodsSaleModel.Count > 0)
                {
                    SaleAudioResult audio = null;
                    if (CommonAppHelper.IsUseAudioAudit)
                    {
                        audio = await saleAudioRecorder.StopAsync();
                    }

                    var baseOperation = new BaseOperation(uow)
                    {
                        BarName = currentBarName,
                        Date = DateTime.Now,
                        Clients = clients,
                        Sum = discountedAmount,
                        TypeOperation = EnTypeOperation.GoodsSale,
                        IsCard = isCard,
                        IsCashBack = isCashBack
                    };

                    var lstGoods = new List<RecieptModelGoods>();
                    foreach (var model in lstGoodsSaleModel)
                    {
                        _ = new GoodsSaleSpecification(uow)
                        {
                            Goods = uow.GetObjectByKey<Goods>(model.Oid),
                            Price = model.Price,
                            BaseOperation = baseOperation,
                            IsHappyHours = model.IsHappyHours
                        };
                        lstGoods.Add(new RecieptModelGoods()
                        {
                            Name = model.GoodsName,
                            Price = model.Price,
                            Sugar = model.Sugar,
                            Syrop = model.SyropName
                        });
                    }

                    var audioData = audio?.Data;
                    if (audioData is { Length: > 0 })
                    {
                        _ = new BaseOperationAudio(uow)
                        {
                            BaseOperation = baseOperation,
                            Audio = audio.Data,
                            MimeType = audio.MimeType ?? "audio/mp4"
                        };
                    }

                    recieptModel = new RecieptModel()
                    {
                        Oid = recieptID,
                        Clients = clients,
                        Total = discountedAmount,
                        IsCard = isCard,
                        ListGoods = lstGoods
                    };

                    // A cashback row is written for every sale with a client: negative when
                    // redeeming, otherwise an accrual, possibly zero.
                    if (clients is not null)
                    {
                        var cashBack = new CashBack(uow)
                        {
                            BaseOperation = baseOperation,
                            Clients = clients,
                        };
                        if (isCashBack)
                        {
                            // Redemption writes off the full undiscounted subtotal as a negative
                            // cashback entry, rounded to a whole unit.
                            cashBack.Sum = Convert.ToInt32(-subTotalAmount);
                        }
                        else
                        {
                            // Accrual counts only cashback-eligible lines at the configured
                            // percentage. For example, eligible lines of 200 and 150 at 5 percent
                            // accrue 17.5.
                            cashBack.Sum = lstGoodsSaleModel.Where(x => x.IsCashBack).Sum(x => x.Price) * cashbackPercent / 100;
                        }
                    }

                    // Operation, line items, audio and cashback are committed together in one unit
                    // of work.
                    uow.CommitChanges();

                    if (clients is not null)
                    {
                        try
                        {
                            // Resets the client's push code on the server after the sale. Failures
                            // are ignored so a committed sale is not reported as failed.
                            await CoreServiceApiClients.SetPushCode(clients.Oid, 0, CommonAppHelper.UserId);
                        }
                        catch
                        {
                            // Сброс кода кэшбэка — не блокируем продажу при сбое API
                        }
                    }

                    await ClearPage();
                }
            }
            catch (Exception ex)
            {
                innerException = ex;
            }

            // The in-progress flag is cleared and the page re-rendered before any captured
            // exception is rethrown. This re-enables the checkout buttons even when the sale
            // failed.
            isSaleOperationInProgress = false;
            await InvokeAsync(StateHasChanged);

            // On failure, the method stops here, so printing, export and catalogue sync only run
            // after a committed sale or an empty-cart call.
            if (innerException != default) throw innerException;

            // Receipt printing happens after the commit. Its failures are swallowed so they do not
            // affect the recorded sale.
            try
            {
                await PrintRecieptThread(recieptModel);
            }
            catch { }

            // The export is queued rather than awaited, so checkout does not wait on the network.
            NetworkOutboxHelper.TryEnqueueExport(() => ExportHelper.ExportSaleOperation(), "ExportSaleAfterSale");

            try
            {
                var (error, newItems) = await Task.Run(ImportHelper.GetAllBaseTableFromSQLServer);
                // The catalogue is reloaded only when the import succeeds and brings new goods.
                // Their names are shown in the toast.
                if (!error && newItems.Count > 0)
                {
                    (uow as Session)?.DropIdentityMap();
                    LoadGoodsCatalogCollections();
                    toastTitle = String.Empty;
                    foreach (var item in newItems)
                        toastTitle = $"{toastTitle}{item}{Environment.NewLine}";
                    await InvokeAsync(StateHasChanged);
                    dxToast.Show();
                }
            }
            catch { }
        }

        private async Task PrintRecieptThread(RecieptModel recieptModel)
        {
            if (String.IsNullOrEmpty(CommonAppHelper.Printer)) return;

            if (!isUSBPrinter)
            {
                await Task.Run(() => PrinterHelperBT.PrintRecieptOnBT(CommonAppHelper.Printer, recieptModel));
            }
            else if (isUSBPrinter && DeviceInfo.Platform == DevicePlatform.WinUI)
            {
                await Task.Run(() =>
                {
                    PrinterHelperUSB.PrintOnUSB(CommonAppHelper.Printer, recieptModel);
                });
            }
        }

        private async Task ShowHelp(object item)
        {
            if (item is GoodsPrice goodsPrice) selectedGoods = goodsPrice.Goods;
            else if (item is GoodsSaleSpecification goodsSaleSpecification) selectedGoods = goodsSaleSpecification.Goods;
            isHelpShow = selectedGoods?.GoodsImage?.Image is not null;
            await InvokeAsync(StateHasChanged);
        }

        private void GroupChanged(GoodsGroup goodsGroup)
        {
            if (goodsGroup is null)
                xpqGoods = xpqGoodsBase.Where(x => x.Goods.IsActive && x.BarName.Oid == currentBarName.Oid).OrderBy(x => x.Goods.Name);
            else
                xpqGoods = xpqGoodsBase.Where(x => x.Goods.IsActive && x.BarName.Oid == currentBarName.Oid && x.Goods.GoodsGroup.Oid == goodsGroup.Oid).OrderBy(x => x.Goods.Name);
        }

        private void ApplyGoodsFilter()
        {
            if (currentBarName is null) return;
            // Search is case-insensitive and trimmed. An empty term shows all goods, ordered by
            // group and then name.
            var term = _goodsNameSearch?.Trim().ToLower();
            var filtered = string.IsNullOrEmpty(term)
                ? xpqGoodsBase
                : xpqGoodsBase.Where(x => x.Goods.Name.ToLower().Contains(term));
            xpqGoods = filtered.OrderBy(x => x.Goods.GoodsGroup.Name).ThenBy(x => x.Goods.Name);
        }

        private async Task RemoveCartItem(GoodsSaleModel item)
        {
            goodsSaleModel = item;
            await RemoveRecord();
        }

        private async Task RemoveRecord()
        {
            var isConfirm = await dialogService.ConfirmAsync(new MessageBoxOptions()
            {
                Text = localizer["Sale_ConfirmRemoveLine"].Value,
                OkButtonText = localizer["Dialog_Yes"].Value,
                CancelButtonText = localizer["Dialog_No"].Value,
                ShowIcon = true,
                ShowCloseButton = false,
                ThemeMode = MessageBoxThemeMode.Rounded,
                RenderStyle = MessageBoxRenderStyle.Secondary,
                CssClass = "my-messagebox"
            });
            if (goodsSaleModel is not null && isConfirm)
            {
                lstGoodsSaleModel.Remove(goodsSaleModel);
                CalculateAllAmount();
                // Emptying the cart abandons the recording for this sale.
                if (lstGoodsSaleModel.Count == 0 && CommonAppHelper.IsUseAudioAudit)
                {
                    await saleAudioRecorder.CancelAsync();
                }

                await SyncCashbackStateAsync(showWarning: false);
            }
        }

        private async Task ClearPage()
        {
            if (CommonAppHelper.IsUseAudioAudit)
            {
                await saleAudioRecorder.CancelAsync();
            }

            clients = null;
            phone = null;
            lstGoodsSaleModel.Clear();
            subTotalAmount = changeAmount = discountedAmount = decimal.Zero;
            receivedAmount = null;
            isCard = false;
            ApplyClientClearedState();
            await SyncCashbackStateAsync(showWarning: false);
        }

        private async Task CashBackCheckedChanged(bool value)
        {
            isCashBack = value;
            CalculateAllAmount();
            await SyncCashbackStateAsync(showWarning: true);
            // The popup opens only if cashback mode survived the CanUseCashback check.
            if (isCashBack)
                isSmsModalVisible = true;
        }

        /// <summary>
        /// Cancelling the popup leaves cashback mode and recalculates totals as a normal sale.
        /// </summary>
        private async Task CloseSmsModal()
        {
            isSmsModalVisible = false;
            isCashBack = false;
            CalculateAllAmount();
            ResetCashbackConfirmation();
        }

        private async Task SmsModalSale()
        {
            isSmsModalVisible = false;
            await CreateSaleOperation();
        }

        private async Task SendMessage()
        {
            try
            {
                if (!String.IsNullOrEmpty(clients.DeviceID))
                {
                    // A new code invalidates any earlier verification and input. It is sent only
                    // to clients with a DeviceID.
                    isCashbackCodeVerified = false;
                    requestSMS = null;
                    // RandomNumberGenerator.GetInt32 excludes its upper bound, so codes run from
                    // 1000 to 9998. They are always four digits, which the SMS_CODE_LENGTH check
                    // in OnKeyUpRequestSMS relies on.
                    codeSMS = RandomNumberGenerator.GetInt32(SMS_CODE_MIN, SMS_CODE_MAX);
                    var sentResp = await CoreServiceApiClients.SetPushCode(clients.Oid, codeSMS, CommonAppHelper.UserId);
                    await CoreServiceApiTelegram.SendTelegramMessageAsync(clients.DeviceID, $"{codeSMS}", CommonAppHelper.UserId);
                    isSMSFieldVisible = true;
                    // A non-null response from the push-code call is shown to staff. The code
                    // field stays visible regardless.
                    if (sentResp is not null)
                    {
                        await CommonAppHelper.MessageBoxInfo(dialogService, sentResp);
                        return;
                    }
                }
                else
                {
                    isSMSFieldVisible = false;
                }
            }
            catch (Exception ex)
            {
                isSMSFieldVisible = false;
                await CommonAppHelper.MessageBoxInfo(dialogService, ex.Message);
            }
        }

        protected async Task OnKeyUpRequestSMS(KeyboardEventArgs e)
        {
            // requestSMS is an int?, so leading zeros are lost. This is harmless because issued
            // codes are always at least 1000.
            var input = (requestSMS is not null ? $"{requestSMS}" : string.Empty).Trim();
            // A match requires exactly four digits equal to the issued code. Because codeSMS is
            // reset to 0 after success or reset, a cleared code can never be matched by four-digit
            // input.
            if (input.Length == SMS_CODE_LENGTH && int.TryParse(input, out var enteredCode) && enteredCode == codeSMS)
            {
                isCashbackCodeVerified = true;
                isSMSFieldVisible = false;
                codeSMS = 0;
                requestSMS = null;
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task AddClientOpenModal()
        {
            if (clients is not null)
                return;

            isAddClientPopupVisible = true;
        }

        private async Task AddClientConfirm()
        {
            var selectedCountry = countryList?.FirstOrDefault(c => c.Code == countryCode);
            if (string.IsNullOrWhiteSpace(phone))
                return;
            if (selectedCountry is null)
            {
                await CommonAppHelper.MessageBoxInfo(dialogService, localizer["Sale_ErrSelectCountry"].Value);
                return;
            }

            // The phone is normalized to E.164 digits for the selected country before it is sent
            // or stored.
            if (!CommonAppHelper.TryToE164Digits(phone, selectedCountry.Code, out var phoneFinal))
            {
                await CommonAppHelper.MessageBoxInfo(dialogService, localizer["Sale_ErrPhoneUnrecognized"].Value);
                return;
            }
            try
            {
                var (clientOid, errorMessage) = await CoreServiceApiClients.AddClient(phoneFinal, CommonAppHelper.UserId);
                // A nonzero Oid with no error means the server created the client. The row is
                // inserted locally under that Oid through a separate unit of work, then read
                // through the page's unit of work.
                if (clientOid != 0 && errorMessage is null)
                {
                    // Create only when server confirms the client does not exist yet.
                    using (var localUow = ConnectionHelper.GetLocalUnitOfWork())
                    {
                        localUow.ExecuteNonQuery("INSERT INTO Clients (Oid, Phone, Name, IsActive, DateCreate, DateUpdate) VALUES (@p0, @p1, '', 1, GETDATE(), GETDATE())", new object[] { clientOid, phoneFinal });
                    }
                    clients = uow.GetObjectByKey<Clients>(clientOid);
                }
                else if (clientOid == 0 && errorMessage is null)
                {
                    // OID=0 + no error = client already exists on server, find locally.
                    clients = uow.FindObject<Clients>(CriteriaOperator.Parse("Phone == ?", phoneFinal));
                    if (clients is not null)
                    {
                        await LoadCashbackAndAiRecommendation(clients.Oid);
                    }
                }
                else
                {
                    await CommonAppHelper.MessageBoxInfo(dialogService, errorMessage);
                }

                isAddClientPopupVisible = false;
                await SyncCashbackStateAsync(showWarning: false);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                await CommonAppHelper.MessageBoxInfo(dialogService, ex.Message);
            }


        }

        private async Task LoadCashbackAndAiRecommendation(int clientsOid)
        {
            try
            {
                // The balance is fetched by the current client's phone. If it fails, the balance
                // shows empty instead of blocking the sale.
                sumCashBack = await CoreServiceApiClients.GetCashbackByPhone(clients.Phone, CommonAppHelper.UserId);
                StateHasChanged();
            }
            catch
            {
                sumCashBack = null;
            }

            try
            {
                var query = new Dictionary<string, string?>
                {
                    ["clientsOid"] = clientsOid.ToString(),
                    ["userId"] = CommonAppHelper.UserId
                };

                var requestUrl = QueryHelpers.AddQueryString("/api/ai/recommendation", query);

                using var req = CoreServiceApi.CreateRequest(HttpMethod.Get, requestUrl);
                using var resp = await CoreServiceApi.HttpLongTime.SendAsync(req).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();
                aiResponse = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch
            {
                // Any recommendation failure shows a localized unavailable message instead of an
                // error.
                aiResponse = localizer["Sale_AiServiceUnavailable"].Value;
            }
        }

        private void ToggleAiExpand()
        {
            if (string.IsNullOrEmpty(aiResponse))
            {
                return;
            }

            isAiRecommendationsExpanded = !isAiRecommendationsExpanded;
        }

        /// <summary>
        /// Everything tied to a client is reset, including cashback mode and its SMS confirmation,
        /// and the totals are recalculated without them.
        /// </summary>
        private void ApplyClientClearedState()
        {
            aiResponse = null;
            sumCashBack = null;
            isAddClientPopupVisible = false;
            isSmsModalVisible = false;
            isAiRecommendationsExpanded = false;
            isCashBack = false;
            ResetCashbackConfirmation();
            CalculateAllAmount();
        }

        private static string CssGetGoodsIcon(GoodsPrice? goodsPrice)
            => goodsPrice?.Goods?.GoodsGroup is { } g ? g.Icon ?? "ph-coffee" : "ph-coffee";

        private static string CssGetGroupIconWrapStyle(GoodsPrice? goodsPrice)
        {
            var color = goodsPrice?.Goods?.GoodsGroup?.Color;
            if (string.IsNullOrWhiteSpace(color))
            {
                return string.Empty;
            }
            // Group colours are inserted into the style unchanged, and the icon text is forced
            // white.
            return $"background-color: {color} !important; color: #fff !important;";
        }

        private static string CssGetGroupColorClass(GoodsPrice? goodsPrice)
            => string.IsNullOrWhiteSpace(goodsPrice?.Goods?.GoodsGroup?.Color)
                ? ""
                : "goods-card-icon-wrap-custom";
    }
}
