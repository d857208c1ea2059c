/*
 * Holds only an empty protected Execute method with no other members.
 */
namespace GarteZo.Components
{
    public class _Imports
    {
        protected void Execute()
        {
        }
    }
}
