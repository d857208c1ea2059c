/*
 * Selects which of two purposes, money or salary, the operation is opened for.
 */
namespace TorsaRix.Enums
{
    public enum EnOpenUCMoneyOperation
    {
        ForMoney,
        ForSalary
    }
}
