/*
 * Declares part of a sales window: a CurrentBill dependency property plus nested data holders, one
 * of which splits a fixed-layout scanned string into an item code and a weight.
 */
using QuateFen.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Size = System.Windows.Size;

namespace QuateFen.Windows.Sales
{
    /// <summary>
    /// Interaction logic for SalesWindowElement.xaml
    /// </summary>
    public partial class SalesCNewDesV3 : Elysium.Controls.Window
    {
        /// <summary>
        /// Registered with a null default, so CurrentBill reads as null until a bill is assigned.
        /// </summary>
        public static readonly DependencyProperty CurrentBillProperty = DependencyProperty.Register(nameof(CurrentBill), typeof(Bill), typeof(SalesCNewDesV3), new PropertyMetadata(null));

        public class PartGroupValue
        {
            public string GroupName { get; set; }
            public int Count { get; set; }
            public string PrinterName { get; set; }
            public string Section { get; set; }
            public bool Cancelled { get; set; }
        }

        private class RecipeStockApplied
        {
            /// <summary>
            /// Each entry pairs a store connector with the quantity deducted from it, kept
            /// alongside the matching Logs.
            /// </summary>
            public readonly List<Tuple<Store_Product_Connector, decimal>> Deducted = new List<Tuple<Store_Product_Connector, decimal>>();
            public readonly List<Product_Log> Logs = new List<Product_Log>();
        }

        public class WeightBarcodeInfo
        {
            public WeightBarcodeInfo(string inp)
            {
                // Characters 2–6 form the code and 7–11 the weight in thousandths; "2100123004500"
                // gives Barcode 123 and Weight 450/1000 = 0.45. Shorter or non-digit input makes
                // Parse throw.
                string barcodePart = new string(inp.Skip(2).Take(5).ToArray());
                string weightPart = new string(inp.Skip(7).Take(5).ToArray());
                Barcode = int.Parse(barcodePart);
                Weight = decimal.Parse(weightPart) / 1000m;
            }

            public int Barcode { get; }
            public decimal Weight { get; }
        }
    }
}
