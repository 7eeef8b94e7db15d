/*
 * Writes BalanceBefore and BalanceAfter onto newly added, non-menu Product_Log rows tracked by the
 * context, working from the added or modified Store_Product_Connector entries in the same context.
 * Each connector claims the unclaimed logs of its product and store, and balances are chained from
 * the connector's original amount to its new one. If no log matches and the amount changed, an
 * automatic adjustment or opening row is added instead. Logs left unclaimed take the current
 * amount of their product's single matching connector. Undo reverses this by detaching the rows
 * Stamp returned and clearing balances on added logs.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;
using QuateFen.Model;

namespace QuateFen.Helper
{
    /// <summary>
    /// Stamp BalanceBefore / BalanceAfter on every Product_Log row that represents
    /// a stock movement.
    /// </summary>
    public static class StockBalanceStamper
    {
        // حركات "تعديل رصيد" / "رصيد إفتتاحي للصنف"
        public const string AutoAdjustType = "تعديل رصيد";
        public const string OpeningType = "رصيد إفتتاحي للصنف";

        /// <summary>
        /// Returns only the automatic rows it created. Any exception stops stamping and is logged,
        /// and the rows added up to that point are still returned, so Undo can remove them.
        /// </summary>
        public static List<Product_Log> Stamp(MatrixEntities db)
        {
            var added = new List<Product_Log>();
            try
            {
                var entries = ((IObjectContextAdapter)db).ObjectContext.ObjectStateManager.GetObjectStateEntries(
                    EntityState.Added | EntityState.Modified)
                    .Where(e => !e.IsRelationship && e.Entity != null)
                    .ToList();

                // Rows that already carry either balance are left untouched, so a second call
                // stamps nothing twice unless Undo has cleared them first.
                var allLogs = entries
                    .Where(e => e.State == EntityState.Added && e.Entity is Product_Log)
                    .Select(e => (Product_Log)e.Entity)
                    .Where(l => !l.IsMenu && l.Product != null && l.BalanceBefore == null
                                && l.BalanceAfter == null)
                    .ToList();

                var conns = new List<Tuple<Store_Product_Connector, decimal, decimal>>();
                foreach (ObjectStateEntry entry in entries)
                {
                    if (!(entry.Entity is Store_Product_Connector c) || c.Product == null) continue;
                    // Added connectors start from zero. Modified ones start from the tracked
                    // original Amount. If that value can't be converted, the connector is skipped
                    // entirely and gets neither log matching nor an automatic row.
                    decimal oldAmt = 0m;
                    if (entry.State == EntityState.Modified)
                    {
                        try { oldAmt = Convert.ToDecimal(entry.OriginalValues["Amount"]); }
                        catch { continue; }
                    }
                    conns.Add(Tuple.Create(c, oldAmt, c.Amount));
                }

                // A log is claimed by the first connector in list order that matches it, so it is
                // never stamped by two connectors.
                var used = new HashSet<Product_Log>();
                foreach (var tuple in conns)
                {
                    var c      = tuple.Item1;
                    decimal oldAmt = tuple.Item2;
                    decimal newAmt = tuple.Item3;

                    var logs = allLogs
                        .Where(l => !used.Contains(l) && SameProduct(l.Product, c.Product)
                                    && SameStore(l.Store, c.Store, conns, l, c))
                        .ToList();
                    foreach (var l in logs) used.Add(l);

                    if (logs.Count == 0)
                    {
                        // No matching log and an unchanged amount means nothing happened, so no
                        // row is written.
                        if (oldAmt != newAmt)
                        {
                            // A shift is attached only when this context is My.Entities. For any
                            // other context the row's shift stays null.
                            var logEntity = NewAutoRow(c, oldAmt, newAmt,
                                db == My.Entities ? My.CurrentShift : null);
                            db.Product_Log.Add(logEntity);
                            added.Add(logEntity);
                        }
                        continue;
                    }

                    // Example with original 10, new 4, and logs for a purchase of 5, spoilage of
                    // 3, then one more log: 10→15, 15→12, then 12→4. The last log is always forced
                    // to the connector's new amount, whatever its type. Types in neither set leave
                    // the running balance unchanged.
                    decimal running = oldAmt;
                    for (int i = 0; i < logs.Count; i++)
                    {
                        var l   = logs[i];
                        decimal after = i == logs.Count - 1
                            ? newAmt
                            : Inbound.Contains(l.SanedType ?? "")  ? running + l.QTY
                            : Outbound.Contains(l.SanedType ?? "") ? running - l.QTY
                            : running;

                        l.BalanceBefore = running;
                        l.BalanceAfter  = after;
                        running = after;
                    }
                }

                // These logs have no changed connector, so the stock did not move as far as the
                // tracker shows. Both balances become the connector's current amount.
                foreach (var l in allLogs.Where(x => !used.Contains(x)).ToList())
                {
                    var c = FindConnector(l);
                    if (c != null)
                    {
                        l.BalanceBefore = c.Amount;
                        l.BalanceAfter  = c.Amount;
                    }
                }
            }
            catch (Exception ex)
            {
                // The nested try keeps a failure while logging from escaping Stamp.
                try { ErrorLog.Write("StockBalanceStamper", ex.GetType().Name + ": " + ex.Message); }
                catch { }
            }
            return added;
        }

        public static void Undo(MatrixEntities db, List<Product_Log> added)
        {
            try
            {
                if (added != null)
                {
                    foreach (var l in added)
                    {
                        // Detaching drops each automatic row from the context so it will not be
                        // saved. A failure on one row does not stop the rest.
                        try { db.Entry(l).State = EntityState.Detached; } catch { }
                    }
                }

                foreach (ObjectStateEntry entry in ((IObjectContextAdapter)db).ObjectContext.ObjectStateManager
                                                   .GetObjectStateEntries(EntityState.Added))
                {
                    // This clears every added non-menu log, not just the ones Stamp touched, so
                    // balances set on such rows elsewhere are lost too.
                    if (entry.Entity is Product_Log l && !l.IsMenu)
                    {
                        l.BalanceBefore = null;
                        l.BalanceAfter  = null;
                    }
                }
            }
            catch (Exception) { }
        }

        private static Product_Log NewAutoRow(Store_Product_Connector c,
                                              decimal before, decimal after,
                                              Shift shift)
        {
            var p = c.Product;
            // Example: before 0, after 8, connector ID 0 gives an opening row with QTY 8 and an
            // empty description. Any other case is an adjustment whose QTY is the absolute
            // difference and whose description says increase or decrease.
            bool isOpening = before == 0m && after > 0m && c.ID == 0;
            return new Product_Log
            {
                ProID        = p.ID,
                Name         = p.Name,
                Barcode      = p.Barcode,
                Marka        = p.Marka,
                Price        = p.FullExport,
                PriceCash    = p.PriceCash,
                QTY          = Math.Abs(after - before),
                SanedType    = isOpening ? OpeningType : AutoAdjustType,
                Description  = isOpening ? "" :
                               after > before ? "زيادة رصيد من غير حركة مسجّلة"
                               : "نقص رصيد من غير حركة مسجّلة",
                DateAdd      = DateTime.Now,
                Issuer_Username = My.Account != null ? My.Account.Username : null,
                Shift        = shift,
                Product      = p,
                Store        = c.Store,
                IsMenu       = false,
                BalanceBefore = before,
                BalanceAfter  = after,
            };
        }

        /// <summary>
        /// Only these types add to the running balance, and only the Outbound types subtract from
        /// it.
        /// </summary>
        private static readonly HashSet<string> Inbound = new HashSet<string>
        {
            "مشتريات",                       // purchase
            OpeningType,                     // opening balance (inbound)
            "مرتجع مبيعات",                 // sale return
        };
        private static readonly HashSet<string> Outbound = new HashSet<string>
        {
            "مسحوبات تصنيع",               // manufacture component pull
            "توالف",                         // spoilage
            "مرتجع مشتريات",                // purchase return
            "تم حذف الصنف",                 // product deleted
        };

        /// <summary>
        /// An ID of zero never matches by value, so two such products match only when they are the
        /// same instance.
        /// </summary>
        private static bool SameProduct(Product a, Product b)
        {
            if (a == null || b == null) return false;
            if (ReferenceEquals(a, b))  return true;
            return a.ID != 0 && a.ID == b.ID;
        }

        private static bool SameStore(Store logStore, Store connStore,
                                      List<Tuple<Store_Product_Connector, decimal, decimal>> conns,
                                      Product_Log l, Store_Product_Connector c)
        {
            // A log with no store is accepted only when its product has exactly one connector
            // among the tracked changes.
            if (logStore == null)
                // Store == null log: match if this is the sole connector for its product
                return conns.Count(t => SameProduct(t.Item1.Product, c.Product)) == 1;
            if (connStore == null)
                return false;
            if (ReferenceEquals(logStore, connStore)) return true;
            return logStore.ID != 0 && logStore.ID == connStore.ID;
        }

        /// <summary>
        /// Looks in the product's own connectors and returns a connector only when exactly one
        /// matches. A log with no store matches every connector, so it resolves only for a product
        /// with a single connector. Any exception yields null.
        /// </summary>
        private static Store_Product_Connector FindConnector(Product_Log l)
        {
            try
            {
                var conns = l.Product.StoreConnectors;
                if (conns == null) return null;
                var matches = conns.Where(c => c != null
                                               && (l.Store == null || SameStore(l.Store, c.Store)))
                                   .ToList();
                return matches.Count == 1 ? matches[0] : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Uses the same rules as SameProduct: null never matches, the same instance matches,
        /// otherwise a non-zero ID must be equal.
        /// </summary>
        private static bool SameStore(Store a, Store b)
        {
            if (a == null || b == null) return false;
            if (ReferenceEquals(a, b)) return true;
            return a.ID != 0 && a.ID == b.ID;
        }
    }
}
