/*
 * Describes one enum member by its value, name, description and integer value.
 */
namespace TorsaRix.Models
{
    public sealed class EnWrapper
    {
        public Enum? Type { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public int Value { get; set; }
    }
}
