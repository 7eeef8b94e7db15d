/*
 * A WPF window that edits one store product entry and its product, then saves through the shared
 * My.Entities context. The constructor fills the pickers and copies the current values into the
 * fields. Saving checks the inputs and writes the new values straight onto the tracked entities.
 * It logs the product before and after the change and updates a matching menu entry. If the save
 * fails, every change is undone in memory. The remaining handlers keep the unit, package-quantity
 * and derived-quantity fields in step while the user types.
 */
using QuateFen.Helper;
using QuateFen.Model;
using QuateFen.Windows.Units;
using System;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace QuateFen.Windows.Stores1
{
    /// <summary>
    /// Interaction logic for EditItem.xaml
    /// </summary>
    public partial class EditItem :Window
    {
        /// <summary>
        /// The entry being edited. Its Product and the entry itself are changed in place, so the
        /// caller's objects hold the new values unless a failed save rolls them back.
        /// </summary>
        Store_Product_Connector storeProduct;
        public EditItem(Store_Product_Connector product)
        {
            InitializeComponent();

            // Groups are loaded into the context before LiveView is asked for the brand list.
            My.Entities.Groups.Load();
            Marka.ItemsSource = Helper.GroupRules.LiveView(true);
            Suppliers.ItemsSource =  My.Entities.Suppliers.ToList();
            com_we7da.ItemsSource = My.Entities.Units.ToList();
            this.storeProduct = product;
            setvalues();
        }

        void setvalues()
        {
            ProductName.Text = storeProduct.Product.Name;
            ProductCost.Text = storeProduct.Product.FullExport.ToString();
            ProductPrice.Text = storeProduct.Product.Price.ToString();
            PriceCash.Text = storeProduct.Product.PriceCash.ToString();

            // Package quantity must be set before the amount. Setting ProductAmount.Text raises
            // ProductAmount_TextChanged, which shows an error when the package field is still
            // empty.
            ProductQtyInPackage.Text = storeProduct.Product.qtyinqty.ToString();
            ProductAmount.Text = storeProduct.Amount.ToString("0.#####", System.Globalization.CultureInfo.InvariantCulture);
            txt_Limted_Qty.Text = storeProduct.Product.Demandlimit.ToString();
            Marka.Text = storeProduct.Product.Marka;
            Marka.IsEditable = false;
            this.Suppliers.Text = storeProduct.Supplier.Name;
            this.Suppliers.IsEditable = false;
            com_we7da.Text = storeProduct.Product.Type_QTY;
            com_we7da.IsEditable = false;
        }




        /// <summary>
        /// Saving needs an actual SelectedItem in the supplier and unit boxes. Text matching an
        /// entry is not enough. The brand is not validated and is taken from Marka.Text as typed.
        /// </summary>
        private void btnSaveEdit(object sender, RoutedEventArgs e)
        {
            var AddedSuppliers = Suppliers.SelectedItem as Supplier;
            if (AddedSuppliers == null)
            {
                MessageBox.Show(Helper.Loc.T("Msg.Items.SelectSupplier"), Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            var AddedUnits = com_we7da.SelectedItem as Unit;
            if (AddedUnits == null)
            {
                MessageBox.Show(Helper.Loc.T("Msg.Items.SelectUnit"), Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (txt_Limted_Qty.Text == "")
            {
                MessageBox.Show(Helper.Loc.T("Msg.Items.EnterReorderLevel"), Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (ProductName.Text == "")
            {
                MessageBox.Show(Helper.Loc.T("Msg.Items.EnterItemName"), Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            decimal Total, Total2, Total3, Total4;
            int Vlimit, Demandlimit;
            // The parse short-circuits, so the first bad field stops the checks. The amount is read
            // in the invariant culture it is shown in; other decimals use the current culture here.
            if (!decimal.TryParse(ProductAmount.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out Total ) || !decimal.TryParse(ProductPrice.Text, out Total2) || !decimal.TryParse(PriceCash.Text, out Total3) ||
              !decimal.TryParse( ProductCost.Text, out Total4) ||
              !int.TryParse(txt_Limted_Qty.Text, out Vlimit) || !int.TryParse(ProductQtyInPackage.Text, out Demandlimit))
            {
                MessageBox.Show(Helper.Loc.T("Msg.Items.EnterValidData"), Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
                // The anonymous snapshot keeps each value that is about to be overwritten, so the
                // failure branch can put them back one by one. Supplier is kept as the entity
                // reference, not its name.
                var productitems = this.storeProduct.Product;
                var oldValues = new
                {
                    productitems.Name,
                    productitems.FullExport,
                    productitems.Price,
                    productitems.PriceCash,
                   productitems.Demandlimit,
                    productitems.Marka,
                    this.storeProduct.Amount,
                    this.storeProduct.Supplier,
                   productitems.qtyinqty,
                    productitems.Type_QTY,
                };
                // This log row is built before any assignment, so it records the old name, prices
                // and brand. The second row, made after the assignments, records the new ones.
                // Neither row is saved until TrySaveChangesWithMessageBox runs.
                var logBefore = AddToProductLog(storeProduct, "قبل  التعديل");

                productitems.Name = ProductName.Text;
                productitems.FullExport = Total4;
                productitems.Price = Total2;
                productitems.PriceCash = Total3;

                productitems.Demandlimit = Vlimit;
                productitems.Marka = Marka.Text;

                productitems.qtyinqty = Demandlimit;
                productitems.Type_QTY = com_we7da.Text;
                this.storeProduct.Amount = Total;
                this.storeProduct.Supplier = AddedSuppliers;

                // Local searches only entities the context is already tracking and does not query
                // the database. A menu entry is synced only if it was loaded earlier, its Barcode
                // equals the product's, its Marka is the fixed products label and it is not
                // deleted.
                var productini = My.Entities.Menus.Local.FirstOrDefault(m => m.Barcode == productitems.Barcode && m.Marka== "المنتجات" && !m.Deleted);
                var oldPriceNameValues = productini == null ? null : new
                {
                    productini.Name,
                    productini.Price
                };

                // Name and price are copied only where they differ from the product's old values.
                // For example, if the price goes from 10 to 12 and the name is unchanged, the menu
                // price becomes 12 and its name is left as it was.
                if (productini != null)
                {
                    if (ProductName.Text != oldValues.Name)
                    {
                        productini.Name = ProductName.Text;
                    }

                    if (Total2 != oldValues.Price)
                    {
                        productini.Price = Total2;
                    }
                }


                var logAfter = AddToProductLog(storeProduct, "بعد التعديل");

                    // A failed save leaves every edited entity modified in the shared context. So
                    // each value is reassigned from the snapshots, and the two log rows are
                    // detached. Without this, a later save elsewhere would write the rejected edit
                    // and its log rows.
                    if (!My.Entities.TrySaveChangesWithMessageBox("تعديل الصنف"))
                    {
                        productitems.Name = oldValues.Name;
                        productitems.FullExport = oldValues.FullExport;
                        productitems.Price = oldValues.Price;
                        productitems.PriceCash = oldValues.PriceCash;
                        productitems.Demandlimit = oldValues.Demandlimit;
                        productitems.Marka = oldValues.Marka;
                        productitems.qtyinqty = oldValues.qtyinqty;
                        productitems.Type_QTY = oldValues.Type_QTY;
                        this.storeProduct.Amount = oldValues.Amount;
                        this.storeProduct.Supplier = oldValues.Supplier;
                        if (productini != null && oldPriceNameValues != null)
                        {
                            productini.Name = oldPriceNameValues.Name;
                            productini.Price = oldPriceNameValues.Price;
                        }

                        foreach (var entry in new[] { logBefore, logAfter })
                        {
                            try
                            {
                                // Errors from detaching are swallowed, so one log row that cannot
                                // be detached does not stop the other from being detached.
                                My.Entities.Entry(entry).State = EntityState.Detached;
                            }
                            catch (Exception) { }
                        }

                      
                        return;
                    }

                        MessageBox.Show(Helper.Loc.T("Msg.Items.UpdatedSuccessfully"), Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Information);
                        this.Close();
            }
        

        /// <summary>
        /// Builds a log row from the product as it is at the moment of the call and adds it to the
        /// context without saving. Marka is taken from the product, like the other fields.
        /// Barcode holds the product ID as text.
        /// </summary>
        private Product_Log AddToProductLog(Store_Product_Connector storeLog, string des)
        {
            var item = storeLog.Product;
            // QTY is read from the product's own Amount, not from the store entry's Amount that
            // the edit window changes. Issuer_Username is null when no account is signed in.
            var product = new Product_Log
            {
                Barcode = item.ID.ToString(),
                ProID = item.ID,
                Name = item.Name,
                Issuer_Username = My.Account != null ? My.Account.Username : null,
                Shift = My.CurrentShift,
                DateAdd = DateTime.Now,
                Marka = item.Marka,
                Price = item.Price,
                PriceCash = item.PriceCash,
                QTY = item.Amount,
                SanedType = des,
                Product = storeLog.Product,
                Store = storeLog.Store
            };
            My.Entities.Product_Log.Add(product);
            return product;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            My.Entities.Groups.Load();
            // Only the group dialog is shown here. Marka.ItemsSource is not reassigned afterwards.
            QuateFen.Helper.WindowHelpers.ShowDialogOwned(new Groups.AddGroups(), this);
        }
        private void AddNewSupliter(object sender, RoutedEventArgs e)
        {
            QuateFen.Helper.WindowHelpers.ShowDialogOwned(new Suppliers.AddSuppliers(), this);
            // The supplier list is read again after the dialog closes, so a supplier added there
            // can be chosen.
            Suppliers.ItemsSource = My.Entities.Suppliers.ToList();
        }
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {

            My.Entities.Units.Load();
            QuateFen.Helper.WindowHelpers.ShowDialogOwned(new AddUnits(), this);
            com_we7da.ItemsSource = My.Entities.Units.ToList();
        }

        /// <summary>
        /// A null selection, or one that is not a Unit, shows the select-unit error. Only the two
        /// Type_Sales values tested below change the layout. Any other value leaves the package
        /// controls as they were.
        /// </summary>
        private void Com_we7da_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!(com_we7da.SelectedItem is Unit cw))
            {
                MessageBox.Show(Helper.Loc.T("Msg.Items.SelectUnit"), Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (cw.Type_Sales == "التجزئة")
            {
                Grid_Qty_in_Qty.Visibility = Visibility.Visible;
                Ch_QTYM.IsChecked = true;
                lab_Qty.Visibility = Visibility.Visible;
                ProductQtyK.Visibility = Visibility.Visible;
            }
            if (cw.Type_Sales == "الوحدة")
            {
                Grid_Qty_in_Qty.Visibility = Visibility.Hidden;
                // Units sold singly force a package quantity of 1, so the derived quantity equals
                // the amount.
                ProductQtyInPackage.Text = "1";
                lab_Qty.Visibility = Visibility.Hidden;
                ProductQtyK.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The two checkboxes act as a pair. Checking one clears the other and enables either the
        /// amount field or the derived-quantity field. St_Q_K becomes visible in both cases.
        /// </summary>
        private void Ch_QTYK_Checked(object sender, RoutedEventArgs e)
        {
            if (Ch_QTYK.IsChecked == true)
            {
                Ch_QTYM.IsChecked = false;
                ProductAmount.IsEnabled = false;
                ProductQtyK.IsEnabled = true;
                St_Q_K.Visibility = Visibility.Visible;
            }
            else if (Ch_QTYM.IsChecked == true)
            {
                Ch_QTYK.IsChecked = false;
                ProductAmount.IsEnabled = true;
                ProductQtyK.IsEnabled = false;
                St_Q_K.Visibility = Visibility.Visible;

            }
        }

        private void ProductAmount_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ProductQtyK.Text = "";
            ProductQtyK.IsReadOnly = true;
            decimal v2;
            // TryParse leaves 0 on failure, so unreadable input gives a total of 0. For example,
            // an amount of 2.5 with a package of 12 shows "30.000" (F3 format). Both parses use
            // the current culture here.
            decimal.TryParse(ProductAmount.Text, out v2);
            decimal qtk;
            decimal.TryParse(ProductQtyInPackage.Text, out qtk);
            decimal total = v2 * qtk;
            ProductQtyK.Text = "" + total.ToString("F3");
        }

        private void ProductAmount_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // With no package quantity the user is warned and nothing is recomputed. This is why
            // setvalues fills the package field first.
            if (ProductQtyInPackage.Text == "")
            {
                MessageBox.Show(Helper.Loc.T("Msg.Items.InvalidPackQuantity"));
                return;
            }
            if (ProductAmount == null)
            {
                return;
            }

            // ProductQtyK is display only. btnSaveEdit never reads it.
            decimal v2;
            decimal.TryParse(ProductAmount.Text, out v2);
            decimal qtk;
            decimal.TryParse(ProductQtyInPackage.Text, out qtk);
            decimal total = v2 * qtk;
            ProductQtyK.Text = "" + total.ToString("F3");


        }

        private void Ch_QTYM_Checked(object sender, RoutedEventArgs e)
        {
            // Mirrors Ch_QTYK_Checked from the other box's side. The first branch runs only when
            // the K box is checked and the M box is not.
            if (Ch_QTYK.IsChecked == true && Ch_QTYM.IsChecked != true)
            {
                Ch_QTYM.IsChecked = false;
                ProductAmount.IsEnabled = false;
                ProductQtyK.IsEnabled = true;
                St_Q_K.Visibility = Visibility.Visible;

            }
            else if (Ch_QTYM.IsChecked == true)
            {
                Ch_QTYK.IsChecked = false;
                ProductAmount.IsEnabled = true;
                ProductQtyK.IsEnabled = false;
                St_Q_K.Visibility = Visibility.Visible;

            }
        }

        /// <summary>
        /// Only warns about an empty package quantity. The derived value typed here is not
        /// converted back into an amount.
        /// </summary>
        private void ProductQtyK_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (ProductQtyInPackage.Text == "")
            {
                MessageBox.Show(Helper.Loc.T("Msg.Items.InvalidPackQuantity"));

                return;
            }
        }
    }
}
