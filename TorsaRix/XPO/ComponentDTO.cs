/*
 * Carries a flat view of a counted component: its id, group id, name and an optional amount. It
 * also builds the list of all counted components, sorted by name, from a unit of work.
 */
using DevExpress.Xpo;

namespace TorsaRix.XPO
{
    public sealed class ComponentDTO
    {
        public int Oid { get; set; }
        public int ComponentGroupOid { get; set; }
        public string? Name { get; set; }
        public int? Amount { get; set; }

        public static List<ComponentDTO> CreateComponentDTO(UnitOfWork uow)
        {
            // The criterion loads only components with IsCount set. The projection and the name
            // ordering then run in memory on the loaded objects, and every Amount is left null.
            return new XPCollection<Component>(uow, DevExpress.Data.Filtering.CriteriaOperator.Parse("IsCount = 1"))
                .Select(x => new ComponentDTO
                {
                    Oid = x.Oid,
                    ComponentGroupOid = x.ComponentGroup.Oid,
                    Name = x.Name,
                    Amount = null
                }).OrderBy(x => x.Name).ToList();
        }
    }
}
