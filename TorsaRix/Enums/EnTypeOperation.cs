/*
 * Kinds of stock and money operations. Each has a Russian label in Display Name and a group in
 * Display Description, which is Goods, Money or Service. EnumHelper builds its component, money
 * and salary lists from fixed subsets of these members.
 */
using System.ComponentModel.DataAnnotations;

namespace TorsaRix.Enums
{
    public enum EnTypeOperation
    {
        [Display(Name = "Закупка", Description = "Goods")]
        GoodsDelivery,
        [Display(Name = "Перемещение", Description = "Goods")]
        GoodsTransfer,
        /// <summary>
        /// The explicit 3 leaves 2 unused, and GoodsClear follows as 4.
        /// </summary>
        [Display(Name = "Продажа", Description = "Goods")]
        GoodsSale = 3,
        [Display(Name = "Списание", Description = "Goods")]
        GoodsClear,
        /// <summary>
        /// Money-side kinds start at 10 and count up to SalaryAdvanceBank at 23; GoodsPayment
        /// belongs to the Money group by its Description despite its name.
        /// </summary>
        [Display(Name = "Оплата поставщику", Description = "Money")]
        GoodsPayment = 10,
        [Display(Name = "Затраты", Description = "Money")]
        MoneyExpenses,
        [Display(Name = "Зарплата", Description = "Money")]
        Salary,
        [Display(Name = "Ввод денег", Description = "Money")]
        MoneyInput,
        [Display(Name = "Инкассация", Description = "Money")]
        MoneyOutput,
        [Display(Name = "Зарплата. Аванс", Description = "Money")]
        SalaryAdvance,
        [Display(Name = "Непробитый товар", Description = "Money")]
        MoneyGoodsPlus,
        [Display(Name = "Ввод денег. Утро", Description = "Money")]
        MoneyInputMorning,
        [Display(Name = "Недостача", Description = "Money")]
        SalaryMoneyLoss,
        [Display(Name = "Уменьшение долга", Description = "Service")]
        DebtMinus,
        [Display(Name = "Увеличение долга", Description = "Service")]
        DebtPlus,
        [Display(Name = "Зарплата. Штраф", Description = "Money")]
        SalaryPenalty,
        [Display(Name = "Зарплата. Премия", Description = "Money")]
        SalaryBonus,
        [Display(Name = "Зарплата. Аванс. Р/С", Description = "Money")]
        SalaryAdvanceBank
    }

    /// <summary>
    /// Member names equal the Description strings used in EnTypeOperation, so a Description maps to
    /// the member of the same name.
    /// </summary>
    public enum EnTypeStateOperation
    {
        Money,
        Goods,
        Service
    }

    }
