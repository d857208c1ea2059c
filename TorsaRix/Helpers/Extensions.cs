/*
 * Extensions for DevExpress XPO units of work, Blazor grids and rounding conversions.
 * CommitChangesWithReload commits a UnitOfWork and then reloads the given collections, so they
 * show what was just saved. The grid helpers start editing only when a UnitOfWork is present.
 */
using DevExpress.Blazor;
using DevExpress.Xpo;
using System;
using System.Collections.Generic;

namespace TorsaRix.Helpers
{
    public static class Extensions
    {

        public static void CommitChangesWithReload(this UnitOfWork uow, List<XPBaseCollection> lstXPCollection)
        {
            // With nothing pending, it neither commits nor reloads, so the collections keep their
            // current contents.
            if (uow == null || uow.GetObjectsToSave().Count == 0)
            {
                return;
            }
            uow?.CommitChanges();
            if (lstXPCollection != null)
            {
                foreach (var xpCollection in lstXPCollection)
                {
                    xpCollection?.Reload();
                }
            }
        }

        public static void AddNewRow(this IGrid grid, UnitOfWork uow)
        {
            if (uow != null)
            {
                grid.StartEditNewRowAsync();
            }
        }

        public static void EditRow(this IGrid grid, UnitOfWork uow)
        {
            if (uow != null)
            {
                grid.StartEditRowAsync(grid.GetFocusedRowIndex(),null);
            }
        }

        public static decimal ConvertToDecimal(this object value, int dec)
        {
            // Math.Round on decimal uses banker's rounding by default, so 2.345 rounded to 2
            // places gives 2.34.
            return Math.Round(Convert.ToDecimal(value), dec);
        }

        public static double ConvertToDouble(this object value, int dec)
        {
            return Math.Round(Convert.ToDouble(value), dec);
        }
    }
}
