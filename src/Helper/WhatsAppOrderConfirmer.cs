/*
 * Turns a WhatsApp order into a saved WaitingBill. Confirm checks that every item is mapped to a
 * menu entry, resolves each menu and builds bill items, using ResolveConnector to pick a
 * store-product link. It then saves the bill through the shared My.Entities context. Problems that
 * stop the order go into ConfirmResult.Error; items placed through a fallback, or dropped for lack
 * of a link, add entries to Warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateFen.Model;
using QuateFen.Windows;

namespace QuateFen.Helper
{
    public static class WhatsAppOrderConfirmer
    {
        /// <summary>
        /// Success and WaitingBillId are set only after a successful save; Warnings is never null.
        /// </summary>
        public class ConfirmResult
        {
            public bool Success { get; set; }
            public int? WaitingBillId { get; set; }
            public string Error { get; set; }
            public List<string> Warnings { get; set; } = new List<string>();
        }

        /// <summary>
        /// Every early return happens before anything is added to the context, so a rejected order
        /// leaves the context untouched.
        /// </summary>
        public static ConfirmResult Confirm(WhatsAppOrder order, decimal? deliveryPrice = null, string deliveryMan = null)
        {
            ConfirmResult result = new ConfirmResult();

            if (order == null) { result.Error = "order is null"; return result; }
            if (order.Items == null || order.Items.Count == 0) { result.Error = "no items in order"; return result; }

            // A single unmapped item rejects the whole order; each one is listed by its raw text,
            // else its display name, else a question mark.
            List<WhatsAppOrderItem> unmapped = order.Items.Where(i => !i.MenuId.HasValue).ToList();
            if (unmapped.Count > 0)
            {
                result.Error = "بعض الأصناف لم يتم ربطها بالمنيو: " + string.Join("، ",
                    unmapped.Select(u => u.RawText ?? u.DisplayName ?? "?"));
                return result;
            }

            // Each distinct menu ID is looked up once, first among entities the context already
            // tracks and then by query.
            Dictionary<int, TheMenu> menus = new Dictionary<int, TheMenu>();
            foreach (WhatsAppOrderItem it in order.Items)
            {
                if (!menus.ContainsKey(it.MenuId.Value))
                {
                    TheMenu m = My.Entities.Menus.Local.FirstOrDefault(x => x.ID == it.MenuId.Value)
                                ?? My.Entities.Menus.FirstOrDefault(x => x.ID == it.MenuId.Value);
                    if (m == null) { result.Error = "صنف " + it.MenuId.Value + " غير موجود في المنيو"; return result; }
                    menus[it.MenuId.Value] = m;
                }
            }

            // Store 1 is used when there is no account or its store ID is not positive.
            int storeId = My.Account != null && My.Account.ID_Store > 0 ? My.Account.ID_Store : 1;

            WaitingBill wb = new WaitingBill
            {
                Date = DateTime.Now,
                NameCust = string.IsNullOrEmpty(order.CustomerName) ? "زبون واتساب" : order.CustomerName,
                PhoneCust = order.PhoneNumber ?? "",
                TableID = 0,
                Delivery = deliveryPrice ?? 0m,
                DeliveryMan = deliveryMan ?? "",
                Issuer = My.Account,
                Shift = My.CurrentShift
            };

            foreach (WhatsAppOrderItem it in order.Items)
            {
                TheMenu menu = menus[it.MenuId.Value];
                // An item with no store link is skipped with a warning instead of failing the
                // whole order.
                Store_Product_Connector conn = ResolveConnector(menu, storeId, result.Warnings);
                if (conn == null)
                {
                    result.Warnings.Add(Loc.F("Ui.WhatsAppOrderConfirmer.NoStoreLink",
                        menu.Name ?? menu.ID.ToString()));
                    continue;
                }

                // A missing unit price falls back to the menu price.
                WaitingBillItem wbi = new WaitingBillItem
                {
                    Name = menu.Name,
                    Amount = it.Quantity,
                    Price = it.UnitPrice ?? menu.Price,
                    OwnerBill = wb,
                    TheMenu = menu,
                    SelectedConnector = conn,
                    NameCust = wb.NameCust,
                    Marka = menu.Marka
                };
                wb.BillItems.Add(wbi);
            }

            // If every item was skipped, nothing is saved and the bill is never added to the
            // context.
            if (wb.BillItems.Count == 0)
            {
                result.Error = "لم يتم تكوين أي أصناف صالحة";
                return result;
            }

            try
            {
                // The ID is read after SaveChanges, once the database has assigned it.
                My.Entities.WaitingBills.Add(wb);
                My.Entities.SaveChanges();
                result.Success = true;
                result.WaitingBillId = wb.ID;
            }
            catch (Exception ex)
            {
                // Take the unsaved bill and its items back out of the shared context.
                foreach (WaitingBillItem wbi in wb.BillItems.ToList())
                    My.Entities.Set<WaitingBillItem>().Remove(wbi);
                My.Entities.WaitingBills.Remove(wb);
                result.Error = "خطأ في حفظ WaitingBill: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Picks a store-product link in this order: a related item's link in the requested store;
        /// then the first related item with any link, warning if it belongs to another store; then
        /// a locally tracked link whose product name equals the menu name, first in the requested
        /// store and then in any store with a warning. Returns null if none of these fits.
        /// </summary>
        private static Store_Product_Connector ResolveConnector(TheMenu menu, int storeId, List<string> warnings)
        {
            if (menu == null) return null;

            var rels = menu.RelatedItemss;
            if (rels != null && rels.Count > 0)
            {
                foreach (var r in rels)
                {
                    if (r == null || r.Connector == null) continue;
                    if (r.Connector.Store != null && r.Connector.Store.ID == storeId) return r.Connector;
                }
                foreach (var r in rels)
                {
                    if (r == null || r.Connector == null) continue;
                    // A link whose store is not set is returned without a warning.
                    if (r.Connector.Store != null && r.Connector.Store.ID != storeId)
                        warnings.Add(Loc.F("Ui.WhatsAppOrderConfirmer.CrossStoreFallback", menu.Name));
                    return r.Connector;
                }
            }

            // Local searches only entities already loaded into the context, so this fallback makes
            // no database query.
            var conns = My.Entities.Stores_Products.Local;
            if (conns != null && conns.Count > 0 && !string.IsNullOrEmpty(menu.Name))
            {
                var byName = conns.FirstOrDefault(c => c != null && c.Store != null
                                                       && c.Store.ID == storeId
                                                       && c.Product != null && c.Product.Name == menu.Name);
                if (byName != null) return byName;

                byName = conns.FirstOrDefault(c => c != null && c.Product != null && c.Product.Name == menu.Name);
                if (byName != null)
                {
                    warnings.Add(Loc.F("Ui.WhatsAppOrderConfirmer.NameMatchFallback", menu.Name));
                    return byName;
                }
            }

            return null;
        }
    }
}
