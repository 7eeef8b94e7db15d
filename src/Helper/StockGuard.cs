using System.Collections.Generic;
using System.Globalization;
using QuateFen.Model;

namespace QuateFen.Helper
{
    /// <summary>
    /// What a sale does when the stock its recipes need is short; the mode is the one chosen in
    /// Settings.
    /// </summary>
    public static class StockGuard
    {
        /// <summary>
        /// The numeric values are what StockGuardModeSelector persists, and they match the order of
        /// the Settings combo box.
        /// </summary>
        public enum GuardMode
        {
            WarnOnly = 0,
            Block = 1,
            Disabled = 2,
        }

        public static GuardMode Mode => StockGuardModeSelector.Current;

        /// <summary>
        /// Checks the bill's recipe lines against the stock they draw on, as checkout will deduct
        /// it (recipe amount times quantity sold). Lines that draw on the same stock entry are
        /// added up, so two lines needing 0.6 each from 1.0 in stock are short together. One
        /// line per short stock entry: "name (menu items): needed &gt; in stock". Disabled mode
        /// checks nothing and returns an empty list; the caller refuses the sale only in Block
        /// mode.
        /// </summary>
        public static List<string> ValidateAllRecipe(ICollection<BillItem> items)
        {
            return ValidateAllRecipe(items, Mode);
        }

        public static List<string> ValidateAllRecipe(ICollection<BillItem> items, GuardMode mode)
        {
            var shortages = new List<string>();
            if (mode == GuardMode.Disabled || items == null)
                return shortages;

            // Keyed by the connector object itself, so two lines drawing on one stock entry add up.
            var needed = new Dictionary<Store_Product_Connector, decimal>();
            var usedBy = new Dictionary<Store_Product_Connector, List<string>>();
            foreach (BillItem item in items)
            {
                if (item == null || item.TheMenu == null || item.TheMenu.RelatedItemss == null)
                    continue;
                foreach (RelatedItems rel in item.TheMenu.RelatedItemss)
                {
                    if (rel == null || rel.Connector == null)
                        continue;
                    decimal amount = rel.Amount * item.Amount;
                    needed.TryGetValue(rel.Connector, out decimal sum);
                    needed[rel.Connector] = sum + amount;
                    if (!usedBy.TryGetValue(rel.Connector, out var names))
                        usedBy[rel.Connector] = names = new List<string>();
                    string itemName = item.Name ?? item.TheMenu.Name;
                    if (!string.IsNullOrEmpty(itemName) && !names.Contains(itemName))
                        names.Add(itemName);
                }
            }

            foreach (var need in needed)
            {
                Store_Product_Connector connector = need.Key;
                if (need.Value <= 0 || need.Value <= connector.Amount)
                    continue;
                string name = connector.Product?.Name ?? ("#" + connector.ID.ToString(CultureInfo.InvariantCulture));
                shortages.Add(name + " (" + string.Join("، ", usedBy[connector]) + "): "
                    + need.Value.ToString("0.###", CultureInfo.InvariantCulture) + " > "
                    + connector.Amount.ToString("0.###", CultureInfo.InvariantCulture));
            }
            return shortages;
        }
    }
}
