/*
 * Marks a waiting bill and its items and change records as Deleted in the shared context and
 * returns the marked objects. Undo can then return those objects to Unchanged. Nothing is saved
 * here; the deletes take effect only when the context is saved.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using QuateFen.Model;

namespace QuateFen.Helper
{
    
    public static class WaitingBillCleanup
    {
        
        /// <summary>
        /// Children are marked before the bill. An untracked or null bill returns an empty list,
        /// which Undo treats as a no-op.
        /// </summary>
        public static List<object> MarkDeleted(WaitingBill bill)
        {
            List<object> marked = new List<object>();
            if (bill == null) return marked;

            DbEntityEntry root = My.Entities.Entry(bill);
            if (root.State == EntityState.Detached)
                return marked; // غير متتبعة — لا شيء لحذفه وتراجع فارغ

            // تحميل صريح للمجموعات حتى تُحذف البنود والتغييرات المحفوظة في القاعدة
            // وإن لم تكن محمّلة في الذاكرة.
            LoadChildren(root, "BillItems");
            LoadChildren(root, "BillChanges");

            if (bill.BillItems != null)
                foreach (WaitingBillItem it in bill.BillItems.ToList()) MarkOne(it, marked);
            if (bill.BillChanges != null)
                foreach (WaitingBillChanges ch in bill.BillChanges.ToList()) MarkOne(ch, marked);
            MarkOne(bill, marked);
            return marked;
        }

        
        /// <summary>
        /// Only objects still in the Deleted state are reset, to Unchanged. Each object is handled
        /// in its own try, so one failure does not stop the rest.
        /// </summary>
        public static void Undo(List<object> marked)
        {
            if (marked == null) return;
            MatrixEntities ctx = My.Entities;
            foreach (object e in marked)
            {
                try
                {
                    DbEntityEntry entry = ctx.Entry(e);
                    if (entry.State == EntityState.Deleted) entry.State = EntityState.Unchanged;
                }
                catch (System.Exception) { }
            }
        }

        private static void LoadChildren(DbEntityEntry entry, string collection)
        {
            // A failed load is ignored; marking then proceeds on whatever children are already in
            // memory.
            try { entry.Collection(collection).Load(); } catch (System.Exception) { }
        }

        private static void MarkOne(object entity, List<object> marked)
        {
            try
            {
                DbEntityEntry entry = My.Entities.Entry(entity);
                // Only objects actually marked are added to the list, so Undo never touches
                // objects this code did not change.
                if (entry.State == EntityState.Detached) return; // غير متتبع — يبقى كما هو
                entry.State = EntityState.Deleted;
                marked.Add(entity);
            }
            catch (System.Exception) { }
        }
    }
}
