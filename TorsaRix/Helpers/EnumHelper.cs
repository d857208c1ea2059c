/*
 * Turns enums into display strings and EnWrapper lists for pickers, reading DisplayAttribute by
 * reflection. GetListFromEnum wraps a whole enum in numeric order. The operation-list methods
 * start from fixed arrays of EnTypeOperation members, wrap each with its label and Description,
 * and sort by label. The arrays also act as membership sets and overlap: for example, Salary is in
 * both the money and salary arrays.
 */
using TorsaRix.Enums;
using TorsaRix.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace TorsaRix.Helpers
{
    public static class EnumHelper
    {

        /// <summary>
        /// Finds the member whose name equals ToString() and returns its TAttribute, or null if it
        /// has none. A value with no single member name, such as combined EnSalaryScheme flags
        /// ("DayRate, PercentBonus") or an undefined number, makes First throw
        /// InvalidOperationException.
        /// </summary>
        public static TAttribute GetAttribute<TAttribute>(this Enum enumValue) where TAttribute : Attribute
        {
            return enumValue.GetType()
                .GetMember(enumValue.ToString())
                .First()
                .GetCustomAttribute<TAttribute>();
        }

        /// <summary>
        /// Returns one DisplayAttribute property as a string. The member is looked up on enumType
        /// rather than on the value's own type, so enumType must be the enum that declares the
        /// value's name.
        /// </summary>
        public static string GetEnumAttribute(this Enum enumValue,
            Type enumType,
            EnDisplayAttribute enDisplayAttribute = EnDisplayAttribute.Name)
        {
            string stringEnu = string.Empty;

            // First throws InvalidOperationException when enumType has no member with that name,
            // for example for combined flags or an undefined number.
            MemberInfo memInfo = enumType.GetMember(enumValue.ToString()).First();

            // A member with no attributes at all falls back to its plain name.
            if (memInfo != null && memInfo.CustomAttributes.Any())
            {
                DisplayAttribute display = memInfo.GetCustomAttribute<DisplayAttribute>();

                switch (enDisplayAttribute)
                {
                    case EnDisplayAttribute.Name:
                        // Name and Description fall back to the member name only when
                        // DisplayAttribute is absent; if a DisplayAttribute has no Description,
                        // the result is null, as for EnClearReason.Expired.
                        stringEnu = display != null ? display.Name : enumValue.ToString();
                        break;
                    case EnDisplayAttribute.Description:
                        stringEnu = display != null ? display.Description : enumValue.ToString();
                        break;
                    case EnDisplayAttribute.ResourceType:
                        // Relies on a DisplayAttribute with ResourceType set, as every
                        // EnSettingName member has; for Printer it gives "System.String", and a
                        // member without one throws NullReferenceException.
                        stringEnu = display!.ResourceType!.ToString()!;
                        break;
                    // Any other EnDisplayAttribute number leaves the result as the empty string.
                    default:
                        break;
                }
            }
            else
            {
                stringEnu = enumValue.ToString();
            }
            return stringEnu;

        }

        /// <summary>
        /// Wraps every value of enumType with its Display name, or its member name when there is
        /// none, plus its int value. Enum.GetValues sorts by number rather than declaration order,
        /// so EnUnit comes out as g, l, pcs, kg, ml.
        /// </summary>
        public static List<EnWrapper> GetListFromEnum(Type enumType)
        {
            if (!enumType.IsEnum)
                throw new ArgumentException("Type must be an enum", nameof(enumType));

            return Enum.GetValues(enumType)
                       .Cast<Enum>()
                       .Select(value => new EnWrapper
                       {
                           Type = value,
                           Name = value.GetAttribute<DisplayAttribute>()?.Name ?? value.ToString(),
                           Value = Convert.ToInt32(value)
                       })
                       .ToList();
        }

        /// <summary>
        /// The six salary operations, including SalaryAdvanceBank, which GetArrayMoneyOperation
        /// leaves out.
        /// </summary>
        public static EnTypeOperation[] GetArraySalaryOperation()
        {
            return new List<EnTypeOperation>()
            {
                EnTypeOperation.Salary,
                EnTypeOperation.SalaryAdvance,
                EnTypeOperation.SalaryAdvanceBank,
                EnTypeOperation.SalaryPenalty,
                EnTypeOperation.SalaryBonus,
                EnTypeOperation.SalaryMoneyLoss
            }.ToArray();
        }

        /// <summary>
        /// Wraps each salary operation with its Russian label and Description ("Money" for all six)
        /// and sorts by label, so the list order follows the labels rather than the enum numbers.
        /// </summary>
        public static List<EnWrapper> GetListSalaryOperation()
        {
            return GetArraySalaryOperation().Select(t => new EnWrapper
            {
                Type = t,
                Value = (int)t,
                Name = t.GetAttribute<DisplayAttribute>()?.Name ?? t.ToString(),
                Description = t.GetAttribute<DisplayAttribute>()?.Description

            }).OrderBy(x => x.Name).ToList();
        }


        /// <summary>
        /// None (0) comes first, showing as a dash.
        /// </summary>
        public static List<EnWrapper> GetListClearReason()
        {
            return GetListFromEnum(typeof(EnClearReason));
        }

        public static List<EnWrapper> GetListUnit()
        {
            return GetListFromEnum(typeof(EnUnit));
        }

        /// <summary>
        /// Three goods operations; GoodsSale is the goods kind left out.
        /// </summary>
        public static EnTypeOperation[] GetArrayComponentOperation()
        {

            return new EnTypeOperation[] { EnTypeOperation.GoodsDelivery, EnTypeOperation.GoodsTransfer, EnTypeOperation.GoodsClear };

        }

        /// <summary>
        /// Eleven operations: every Money-described kind except SalaryAdvanceBank, and neither
        /// Service debt kind.
        /// </summary>
        public static EnTypeOperation[] GetArrayMoneyOperation()
        {
            return new List<EnTypeOperation>()
            {
                EnTypeOperation.GoodsPayment,
                EnTypeOperation.MoneyExpenses,
                EnTypeOperation.Salary,
                EnTypeOperation.MoneyInput,
                EnTypeOperation.MoneyOutput,
                EnTypeOperation.SalaryAdvance,
                EnTypeOperation.MoneyInputMorning,
                EnTypeOperation.SalaryMoneyLoss,
                EnTypeOperation.MoneyGoodsPlus,
                EnTypeOperation.SalaryPenalty,
                EnTypeOperation.SalaryBonus
            }.ToArray();
        }


        /// <summary>
        /// Same wrapping and label sort as GetListSalaryOperation, applied to the eleven money
        /// operations.
        /// </summary>
        public static List<EnWrapper> GetListMoneyOperation()
        {
            return GetArrayMoneyOperation().Select(t => new EnWrapper
            {
                Type = t,
                Value = (int)t,
                Name = t.GetAttribute<DisplayAttribute>()?.Name ?? t.ToString(),
                Description = t.GetAttribute<DisplayAttribute>()?.Description

            }).OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// A subset of the salary array; of these three, only SalaryAdvanceBank is absent from
        /// GetArrayMoneyOperation.
        /// </summary>
        public static EnTypeOperation[] GetArrayNonCashSalaryOperation()
        {
            return new List<EnTypeOperation>()
            {
                EnTypeOperation.SalaryBonus,
                EnTypeOperation.SalaryPenalty,
                EnTypeOperation.SalaryAdvanceBank
            }.ToArray();
        }

        /// <summary>
        /// Label-sorted EnWrapper list over the three non-cash salary operations.
        /// </summary>
        public static List<EnWrapper> GetListNonCashSalaryOperation()
        {
            return GetArrayNonCashSalaryOperation().Select(t => new EnWrapper
            {
                Type = t,
                Value = (int)t,
                Name = t.GetAttribute<DisplayAttribute>()?.Name ?? t.ToString(),
                Description = t.GetAttribute<DisplayAttribute>()?.Description

            }).OrderBy(x => x.Name).ToList();
        }
    }
}
