/*
 * Pushes locally stored records to a remote service and removes each one from the local database
 * once the service accepts it. Each public method opens its own unit of work, queries one kind of
 * record, hands each record to a private sender that builds a JSON POST and reports success as a
 * bool, marks accepted records for deletion and commits once at the end. A per-method semaphore,
 * taken without waiting, lets only one run of the same export proceed at a time, and a second call
 * made during a run returns at once. A failure inside a sender only keeps that record, while a
 * failure outside it abandons the whole run until the next call.
 */
using TorsaRix.Enums;
using TorsaRix.Helpers;
using TorsaRix.Models;
using TorsaRix.XPO;
using DevExpress.Xpo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace GarteZo.Helpers
{
    /// <summary>
    /// Apart from the semaphores the class holds no state, so every caller shares the same four
    /// locks.
    /// </summary>
    public static class ExportHelper
    {
        /// <summary>
        /// An initial and maximum count of one makes each semaphore a lock for a single export, so
        /// sale, day-close, work-time and money runs do not block one another.
        /// </summary>
        private static readonly SemaphoreSlim semaphoreSale = new SemaphoreSlim(1, 1);
        private static readonly SemaphoreSlim semaphoreDay = new SemaphoreSlim(1, 1);
        private static readonly SemaphoreSlim semaphoreWork = new SemaphoreSlim(1, 1);
        private static readonly SemaphoreSlim semaphoreMoney = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Sends every stored goods-sale operation one at a time, awaiting each request before
        /// starting the next, so one slow request delays all later records.
        /// </summary>
        public static async Task ExportSaleOperation()
        {
            // Блокируем повторный вход, если предыдущая синхронизация все еще выполняется
            // Используем WaitAsync(0), чтобы не ждать, а сразу вернуть false, если занято
            bool acquired = await semaphoreSale.WaitAsync(0);
            // The return sits before the try, so the finally block only releases a semaphore this
            // call actually holds; moving it inside would release a lock owned by another run and
            // let two runs overlap.
            if (!acquired) return;

            try
            {
                using var uow = ConnectionHelper.GetLocalUnitOfWork();
                // Only GoodsSale records are taken here, and ordering by Date sends them oldest
                // first.
                var orders = uow.Query<BaseOperation>().Where(x => x.TypeOperation == EnTypeOperation.GoodsSale).OrderBy(x => x.Date);

                foreach (var item in orders)
                {
                    // The private overload catches every exception and returns false, so a failed
                    // record is simply kept and the loop goes on to the next one.
                    bool isOk = await ExportSaleOperation(item);
                    if (isOk)
                    {
                        // In a unit of work the deletion takes effect only at CommitChanges; until
                        // then the record still exists locally.
                        uow.Delete(item);
                    }
                }

                // One commit covers all accepted records, so if an exception escapes the loop
                // before this line, none of the deletions are saved and records the service
                // already accepted are sent again on the next call.
                uow.CommitChanges();
            }
            catch
            {
                // Ошибки сети или БД - просто выходим, повторим при следующем вызове
            }
            finally
            {
                // Освобождаем блокировку в любом случае!
                semaphoreSale.Release();
            }
        }

        /// <summary>
        /// Same pattern for day-close records, with no filter or ordering, so they go out in
        /// whatever order the query yields.
        /// </summary>
        public static async Task ExportDayClose()
        {
            bool acquired = await semaphoreDay.WaitAsync(0);
            if (!acquired) return;

            try
            {
                using var uow = ConnectionHelper.GetLocalUnitOfWork();
                var dayCloses = uow.Query<DayCloseOperation>();
                    foreach (var item in dayCloses)
                    {
                        bool isOk = await ExportDayCloseOperation(item);
                        if (isOk)
                        {
                            uow.Delete(item);
                        }
                    }
                uow.CommitChanges();
            }
            catch
            {
                // Ошибки сети или БД - просто выходим, повторим при следующем вызове
            }
            finally
            {
                // Освобождаем блокировку в любом случае!
                semaphoreDay.Release();
            }
        }

        /// <summary>
        /// Same pattern for work-time records, unfiltered and unordered.
        /// </summary>
        public static async Task ExportWorkTime()
        {
            bool acquired = await semaphoreWork.WaitAsync(0);
            if (!acquired) return;

            try
            {
                using var uow = ConnectionHelper.GetLocalUnitOfWork();
                var workTimes = uow.Query<WorkTime>();
                foreach (var item in workTimes)
                {
                    bool isOk = await ExportWorkTime(item);
                    if (isOk)
                    {
                        uow.Delete(item);
                    }
                }
                uow.CommitChanges();
            }
            catch
            {
                // Ошибки сети или БД - просто выходим, повторим при следующем вызове
            }
            finally
            {
                // Освобождаем блокировку в любом случае!
                semaphoreWork.Release();
            }
        }

        /// <summary>
        /// Exports every BaseOperation whose type is not in the exclusion list, treating all
        /// remaining types as money operations.
        /// </summary>
        public static async Task ExportMoney()
        {
            bool acquired = await semaphoreMoney.WaitAsync(0);
            if (!acquired) return;

            try
            {
                using var uow = ConnectionHelper.GetLocalUnitOfWork();
                // GoodsSale is handled by ExportSaleOperation instead, while GoodsDelivery,
                // GoodsTransfer and GoodsClear are sent by none of the methods in this class.
                var excludeList = new List<EnTypeOperation>{
                    EnTypeOperation.GoodsDelivery,
                    EnTypeOperation.GoodsTransfer,
                    EnTypeOperation.GoodsSale,
                    EnTypeOperation.GoodsClear };
                var moneyOperations = uow.Query<BaseOperation>().Where(x => !excludeList.Contains(x.TypeOperation));
                foreach (var item in moneyOperations)
                {
                    bool isOk = await ExportMoneyOperation(item);
                    if (isOk)
                    {
                        uow.Delete(item);
                    }
                }
                uow.CommitChanges();
            }
            catch
            {
                // Ошибки сети или БД - просто выходим, повторим при следующем вызове
            }
            finally
            {
                // Освобождаем блокировку в любом случае!
                semaphoreMoney.Release();
            }
        }

        /// <summary>
        /// Builds the sale request from the operation, its goods lines and its first audio clip,
        /// and posts it to /api/sale/add. Any exception, such as a null BarName or Goods reference,
        /// gives false, so the caller keeps the record.
        /// </summary>
        static async Task<bool> ExportSaleOperation(BaseOperation baseOperation)
        {
            try
            {
                using var req = CoreServiceApi.CreateRequest(HttpMethod.Post, "/api/sale/add");
                var listGoodsSaleSpecificationDTOs = new List<GoodsSaleSpecificationDTO>();
                // Each goods line becomes one DTO with the goods Oid, its price and the
                // happy-hours flag; an operation with no lines sends an empty list.
                foreach (var goodsSaleSpec in baseOperation.XPCGoodsSpecification)
                {
                    listGoodsSaleSpecificationDTOs.Add(new GoodsSaleSpecificationDTO
                    {
                        GoodsOid = goodsSaleSpec.Goods.Oid,
                        Price = goodsSaleSpec.Price,
                        IsHappyHours = goodsSaleSpec.IsHappyHours,
                    });
                }

                BaseOperationAudioDTO? soundDTO = null;
                // Only the first attached audio record is sent and any others are ignored; a
                // missing record or a null or empty byte array leaves SaleAudio null.
                var sound = baseOperation.XPCBaseOperationAudio.FirstOrDefault();
                var audioBytes = sound?.Audio;
                if (audioBytes is not null && audioBytes.Length > 0)
                {
                    // BitConverter.ToString writes the bytes as dash-separated uppercase hex
                    // pairs, so removing the dashes leaves a plain hex string: bytes 0x1F, 0xA0
                    // become "1F-A0" and then "1FA0", two characters per byte.
                    soundDTO = new BaseOperationAudioDTO()
                    {
                        Hex = BitConverter.ToString(audioBytes).Replace("-", ""),
                        MimeType = sound?.MimeType,
                    };
                }

                // TypeOperation is set to GoodsSale outright rather than copied from the record. A
                // null Clients reference sends a null Oid, while BarName is dereferenced directly.
                // LocalGuid and the current UserId are sent with every record.
                req.Content = JsonContent.Create(
                    new BaseOperationRequest
                    {
                        BaseOperationDTO = new BaseOperationDTO
                        {
                            Date = baseOperation.Date,
                            TypeOperation = EnTypeOperation.GoodsSale,
                            BarNameOid = baseOperation.BarName.Oid,
                            ClientsOid = baseOperation.Clients?.Oid,
                            Sum = baseOperation.Sum,
                            IsCard = baseOperation.IsCard,
                            IsCashBack = baseOperation.IsCashBack,
                            LocalGuid = baseOperation.LocalGuid,
                            ListGoodsSaleSpecificationDTO = listGoodsSaleSpecificationDTOs,
                            SaleAudio = soundDTO
                        },
                        UserId = CommonAppHelper.UserId
                    });
                using var resp = await CoreServiceApi.Http.SendAsync(req).ConfigureAwait(false);
                // Only a success status counts as sent; a rejected send keeps the record.
                return resp.IsSuccessStatusCode;
            }
            catch
            {
                // Network errors, timeouts and serialization failures all end here and are
                // reported as not sent.
                return false;
            }
        }

        /// <summary>
        /// Posts one work-time record to /api/worktime/add; BarName and Staff are both dereferenced
        /// directly, so a missing one throws inside the try and the method returns false.
        /// </summary>
        static async Task<bool> ExportWorkTime(WorkTime workTime)
        {
            try
            {
                using var req = CoreServiceApi.CreateRequest(HttpMethod.Post, "/api/worktime/add");
                req.Content = JsonContent.Create(
                    new WorkTimeRequest
                    {
                        WorkTimeDTO = new WorkTimeDTO
                        {
                            Date = workTime.Date,
                            BarNameOid = workTime.BarName.Oid,
                            StaffOid = workTime.Staff.Oid,
                            WorkHours = workTime.WorkHours,
                            LocalGuid = workTime.LocalGuid,
                        },
                        UserId = CommonAppHelper.UserId
                    });
                using var resp = await CoreServiceApi.Http.SendAsync(req).ConfigureAwait(false);
                return resp.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Posts a money operation to /api/money/add and copies the record's own TypeOperation. The
        /// client, staff, expense and supplier references are optional and are sent as null Oids
        /// when absent, while BarName must be set.
        /// </summary>
        static async Task<bool> ExportMoneyOperation(BaseOperation baseOperation)
        {
            try
            {
                using var req = CoreServiceApi.CreateRequest(HttpMethod.Post, "/api/money/add");
                req.Content = JsonContent.Create(
                    new BaseOperationRequest
                    {
                        BaseOperationDTO = new BaseOperationDTO
                        {
                            Date = baseOperation.Date,
                            BarNameOid = baseOperation.BarName.Oid,
                            TypeOperation = baseOperation.TypeOperation,
                            Sum = baseOperation.Sum,
                            Note = baseOperation.Note,
                            ClientsOid = baseOperation.Clients?.Oid,
                            StaffOid = baseOperation.Staff?.Oid,
                            ExpensesOid = baseOperation.Expenses?.Oid,
                            SupplierOid = baseOperation.Supplier?.Oid,
                            LocalGuid = baseOperation.LocalGuid,
                        },
                        UserId = CommonAppHelper.UserId
                    });
                using var resp = await CoreServiceApi.Http.SendAsync(req).ConfigureAwait(false);
                return resp.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Posts a day-close record with its cash and card sums and both coffee counters to
        /// /api/dayclose/add, returning false on a failure status or any exception.
        /// </summary>
        static async Task<bool> ExportDayCloseOperation(DayCloseOperation dayCloseOperation)
        {
            try
            {
                using var req = CoreServiceApi.CreateRequest(HttpMethod.Post, "/api/dayclose/add");
                req.Content = JsonContent.Create(
                    new DayCloseRequest
                    {
                        DayCloseDTO = new DayCloseDTO
                        {
                            Date = dayCloseOperation.Date,
                            BarNameOid = dayCloseOperation.BarName.Oid,
                            SumCash = dayCloseOperation.SumCash,
                            SumCard = dayCloseOperation.SumCard,
                            CoffeCountA = dayCloseOperation.CoffeCountA,
                            CoffeCountADispose = dayCloseOperation.CoffeCountADispose,
                            LocalGuid = dayCloseOperation.LocalGuid,
                        },                     
                        UserId = CommonAppHelper.UserId
                    });
                using var resp = await CoreServiceApi.Http.SendAsync(req).ConfigureAwait(false);
                return resp.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }
    }
}
