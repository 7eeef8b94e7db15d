/*
 * Runs the add-product window: it adds new products, edits existing ones, lists products in a
 * searchable grid, and fills the shared barcode print cart. The constructor loads products into
 * the shared `My.Entities` context and binds the grid to a filtered view of its local cache; the
 * combo boxes bind to the other local sets. `AddNewProduct_Click` has two modes chosen by
 * `updateProduct`. When it is set by `BeginEdit`, the button saves that product through
 * `SaveUpdateing`; when it is null, it validates the form and saves a new product with its store
 * connector. The cart handlers add products to `My.BarcodeCart` and then reuse the one
 * `My.CartWindow`.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Data.Entity;
using System.ComponentModel;
using QuateFen.Helper;



namespace QuateFen.Windows.Items
{
    public partial class AddItem : Window
    {
        /// <summary>
        /// The product being edited. While it is non-null, the save button updates this product
        /// instead of creating one. `BeginEdit` sets it, and a successful save clears it.
        /// </summary>
        Model.Product updateProduct;
        public AddItem()
        {
            InitializeComponent();
            // Fills `Products.Local`, which the grid view, the ID guards, the barcode check and
            // the auto-code count all read. The other combo sources below bind to `Local` sets
            // that are not loaded here, so they show only entities the context already tracks.
            My.Entities.Products.Load();
            ST_Report.Visibility = System.Windows.Visibility.Collapsed;

            // Lets XAML bindings reach `ProductsFilterString` and `MyProductsCollection` on this
            // window.
            this.DataContext = this;

            // The view wraps a `Where` query over `Local` that leaves out products whose `Marka`
            // is "المنتجات". Because it is not the observable collection itself, products added
            // later show only after `Refresh` runs the query again.
            MyProductsCollection = CollectionViewSource.GetDefaultView(My.Entities.Products.Local.Where(x => x.Marka != "المنتجات"));
            MyProductsCollection.Filter = Products_Filter;
            Products.ItemsSource = MyProductsCollection;



            _store.ItemsSource = My.Entities.Stores.Local;
            _store.DisplayMemberPath = "Name";
            _creditor.ItemsSource = My.Entities.Suppliers.Local;
            _creditor.DisplayMemberPath = "Name";
            com_we7da.ItemsSource = My.Entities.Units.Local;
            com_we7da.DisplayMemberPath = "Type_Unit";
            Marka.ItemsSource = GroupRules.LiveView();
            Marka.DisplayMemberPath = "Type_Group";
            // Setting index 0 on `com_we7da` raises `Com_we7da_SelectionChanged`, so the
            // quantity-in-package field is set up before the user touches it.
            _store.SelectedIndex = 0;
            _creditor.SelectedIndex = 0;
            com_we7da.SelectedIndex = 0;
            dt_Dateend.SelectedDate = DateTime.Now;
        }

        private void FilterCollection(ICollectionView collection)
        {
            if (collection != null)
                collection.Refresh();
        }

        /// <summary>
        /// Grid view whose filter is `Products_Filter`. Its `Refresh` is triggered by filter text
        /// changes and after a product is added.
        /// </summary>
        public ICollectionView MyProductsCollection { get; set; }


        string _productsFilterString;
        /// <summary>
        /// Each assignment refreshes the view, so the grid filters as the bound text changes.
        /// </summary>
        public string ProductsFilterString
        {
            get { return _productsFilterString; }
            set
            {
                _productsFilterString = value;
                FilterCollection(MyProductsCollection);
            }
        }

        /// <summary>
        /// Non-product items are always rejected. An empty filter, or a product with a null `Name`,
        /// always passes.
        /// </summary>
        public bool Products_Filter(object obj)
        {
            Model.Product product = obj as Model.Product;
            // Matches a case-insensitive substring of "Name Barcode ID" against the trimmed
            // filter. For example, Name "Green Tea", Barcode "1002" and ID 7 give "green tea 1002
            // 7", so a filter of " TEA " or "1002" matches it.
            return product != null && (String.IsNullOrEmpty(ProductsFilterString) ||
                   product.Name == null ||
                   string.Format("{0} {1} {2}", product.Name, product.Barcode, product.ID).ToLower().Contains(ProductsFilterString.Trim().ToLower()));

        }

        /// <summary>
        /// Adapts the package field to the unit's sales type. "التجزئة" shows the field and blanks
        /// it so a quantity must be typed. "الوحدة" hides it and fixes it at "1". Any other type
        /// leaves the field as it is.
        /// </summary>
        private void Com_we7da_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Model.Unit unit = com_we7da.SelectedItem as Model.Unit;
            if (unit == null)
            {
                MessageBox.Show(Loc.T("Msg.Items.SelectUnit"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            if (unit.Type_Sales == "التجزئة")
            {
                Grid_Qty_in_Qty.Visibility = System.Windows.Visibility.Visible;
                ProductQtyInPackage.Text = "";
            }
            if (unit.Type_Sales == "الوحدة")
            {
                Grid_Qty_in_Qty.Visibility = System.Windows.Visibility.Collapsed;
                ProductQtyInPackage.Text = "1";
            }

        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            Stores1.AddStores addstore = new Stores1.AddStores();
            WindowHelpers.ShowDialogOwned(addstore, this);
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            Units.AddUnits additems = new Units.AddUnits();
            WindowHelpers.ShowDialogOwned(additems, this);
        }

        private void AddNewSupliter(object sender, RoutedEventArgs e)
        {
            Suppliers.AddSuppliers addsupliers = new Suppliers.AddSuppliers();
            WindowHelpers.ShowDialogOwned(addsupliers, this);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Groups.AddGroups addgroups = new Groups.AddGroups();
            WindowHelpers.ShowDialogOwned(addgroups, this);
            // Reloads groups and rebinds `Marka` after the dialog closes, so a group added there
            // appears in the list at once.
            My.Entities.Groups.Load();
            Marka.ItemsSource = GroupRules.LiveView();
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed text containing a non-digit. "5" passes, but "." or "-" is
            // blocked, so these fields accept only whole non-negative numbers.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Returns false without touching the entity if either field fails to parse, which keeps
        /// edit mode active. Only name, price, package quantity and group are written back. The
        /// barcode shown in `ProductId` is not.
        /// </summary>
        private bool SaveUpdateing(Model.Product product)
        {

            decimal price, QtyInPackage;
            if (!Decimal.TryParse(ProductPrice.Text, out price)
                || !Decimal.TryParse(ProductQtyInPackage.Text, out QtyInPackage))
            {
                MessageBox.Show(Loc.T("Msg.Items.EnterAllDataCorrectly"), Loc.T("Common.Warning"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return false;
            }

            product.Name = ProductName.Text;
            product.Price = price;
            product.qtyinqty = QtyInPackage;
            product.Marka = Marka.Text;
            // The product is already tracked by the context, so `SaveChanges` writes these
            // property changes with no extra attach step.
            My.Entities.SaveChanges();
            MessageBox.Show(Loc.T("Msg.Items.UpdatedSuccessfully"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"));
            return true;
        }

        private void AddNewProduct_Click(object sender, RoutedEventArgs e)
        {
            // In edit mode the same button saves the edited product instead of adding a new one.
            // If SaveUpdateing fails to parse, edit mode stays active and the form is kept.
            if (updateProduct != null)
            {
                if (!SaveUpdateing(updateProduct))
                    return;
                updateProduct = null;
                Tabs.SelectedIndex = 1;
                ClearItems();
                GBTitle.Header = Loc.T("Msg.Items.TitleAddNewItem");
                SaveBtn.Content = Loc.T("Items.AddItem.SaveItem");
                return;
            }

            // Adding is refused once a product with ID 10000 or a bill item with ID 100000 exists
            // in the local caches. Only a message is shown.
            if (My.Entities.Products.Local.Any(x => x.ID == 10000))
            {
                MessageBox.Show(Loc.T("Msg.AddItem.ContactSupport"));
                return;
            }
            if (My.Entities.BillItems.Local.Any(x => x.ID == 100000))
            {
                MessageBox.Show(Loc.T("Msg.AddItem.ContactSupport"));
                return;
            }

            Model.Store store = _store.SelectedItem as Model.Store;
            if (store == null)
            {
                MessageBox.Show(Loc.T("Msg.Items.SelectStore"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            Model.Supplier supplier = _creditor.SelectedItem as Model.Supplier;
            if (supplier == null)
            {
                MessageBox.Show(Loc.T("Msg.Items.SelectSupplier2"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            Model.Unit unit = com_we7da.SelectedItem as Model.Unit;
            if (unit == null)
            {
                MessageBox.Show(Loc.T("Msg.Items.SelectUnit"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // The reorder level is checked only for empty text. Text that fails `int.TryParse`
            // below still saves, with a value of 0.
            if (txt_Limted_Qty.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Items.EnterReorderLevel"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            decimal Amount, price, priceGomla, priceCash, priceGomlaAgel, cost, HalfExport,ms3r2;
            DateTime dateend;
            int flimt, qtyinqty;

            // Each failed parse leaves its variable at the type's default value: 0 for the numbers
            // and `DateTime.MinValue` for `dateend`. Blank optional prices are therefore saved as
            // zero rather than rejected.
            Decimal.TryParse(ProductAmount.Text, out Amount);
            Decimal.TryParse(ProductPrice.Text, out price);
            Decimal.TryParse(pricegomla.Text, out priceGomla);
            Decimal.TryParse(PriceCash.Text, out priceCash);
            Decimal.TryParse(PriceGomlaAgel.Text, out priceGomlaAgel);
            Decimal.TryParse(ProductCost.Text, out cost);
            DateTime.TryParse(dt_Dateend.Text, out dateend);
            Decimal.TryParse(ProductHalfExportPrice.Text, out HalfExport);
            Decimal.TryParse(m2as.Text, out ms3r2);
            int.TryParse(txt_Limted_Qty.Text, out flimt);
            int.TryParse(ProductQtyInPackage.Text, out qtyinqty);


            // `qtyinqty` was already parsed above, so this assignment only changes the visible
            // field and the empty check that follows.
            if (unit.Type_Sales == "الوحدة")
            {
                ProductQtyInPackage.Text = "1";
            }
            if (ProductQtyInPackage.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Items.SelectQuantity"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // `Type_QTY` stores the unit combo's display text, and `Marka` stores the group
            // combo's text, rather than references to those entities.
            Model.Product product = new Model.Product()
            {
                Barcode = ProductId.Text,
                Name = ProductName.Text,
                Price = price,
                FullExport = cost,
                HalfExport = HalfExport,
                qtyinqty = qtyinqty,
                PriceGomla = priceGomla,
                PriceCash = priceCash,
                PriceGomlaAgel = priceGomlaAgel,
                Marka = Marka.Text,
                Type_QTY = com_we7da.Text,
                DateAdd = DateTime.Now,
                DateEnd = dateend,
                Demandlimit = flimt,
                
            };

            // Links the new product to the chosen store and supplier, holding the opening stock
            // from `ProductAmount`. The cart handlers later read `Amount` as the default print
            // count.
            Model.Store_Product_Connector connector = new Model.Store_Product_Connector()
            {
                Amount = Amount,
                Store = store,
                Product = product,
                Supplier = supplier,
            };

            // Runs before anything is added to the context, so on a duplicate barcode the built
            // product and connector are simply dropped. An empty barcode also counts as a
            // duplicate if any cached product has an empty barcode.
            if (My.Entities.Products.Local.Any(x => x.Barcode == product.Barcode))
            {
                MessageBox.Show(Loc.T("Msg.Items.BarcodeExists"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // The connector is added to both navigation collections and the product to its set.
            // One `SaveChanges` then inserts the product and the connector together.
            store.Product_Connectors.Add(connector);
            product.StoreConnectors.Add(connector);
            My.Entities.Products.Add(product);

            My.Entities.SaveChanges();
            MessageBox.Show(Loc.T("Msg.Items.AddedSuccessfully"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Asterisk);


            ClearItems();
            // Replaces the code `ClearItems` just wrote. Here the next code comes from a database
            // `Count()` plus 1000, so with 4 products saved the next barcode is "1004".
            if (ch_AutoCode.IsChecked == true)
            {

                var count = My.Entities.Products.Count();
                if (count == 0)
                {
                    ProductId.Text = "1000";
                }
                else
                {
                    ProductId.Text = (count + 1000).ToString();
                }
            }
            else if (ch_AutoCode.IsChecked == false)
            {
                ProductId.Text = "";
            }

            // تحديث القائمة لمنع حدوث خطأ عند الإدخال الثاني
            MyProductsCollection.Refresh();
            // Puts the cursor back on the name field, ready for the next entry.
            ProductName.Focus();
        }

        #region Add New Cart

        /// <summary>
        /// Keeps a single shared cart window. It is created on first use and shown again on later
        /// calls, whichever handler calls it.
        /// </summary>
        private void ShowCartWindow()
        {
            // تأكد من أن النافذة تم إنشاؤها وأنها قيد العرض.
            if (My.CartWindow == null)
            {
                My.CartWindow = new BarcodeGeneratorCart(); 
            }
            My.CartWindow.Show(); // عرض النافذة
        }

        /// <summary>
        /// Reads the product from the clicked row's data context. A product already in the cart,
        /// compared by reference, is not added again, but the cart window still opens.
        /// </summary>
        private void AddToBarcodeCartButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                // الحصول على Model.Product من DataContext للزر
                var product = btn.DataContext as Model.Product;

                if (product != null)
                {
                    // التحقق مما إذا كان المنتج موجودًا بالفعل في السلة
                    if (!My.BarcodeCart.Any(x => x.Product == product))
                    {
                        // Instantiate - انشاء نسخة من BarcodeCartItem باستخدام Model.Product
                        Decimal db;
                        Decimal.TryParse(ProductAmount.Text, out db);

                        // The default print count is the first store connector's `Amount`, rounded
                        // by `Convert.ToInt32`, which rounds halves to even (2.5 gives 2). A
                        // product with no connectors gets 0.
                        var Item = new Model.BarcodeCartItem()
                        {
                            Product = product, // تخزين Model.Product مباشرة
                            Image = My.GenerateBarcode(product.Barcode), // تمرير الباركود مباشرة
                            AmountToPrint = Convert.ToInt32(product.StoreConnectors?.FirstOrDefault()?.Amount ?? 0) // استخدام عدد الطباعة من متوفر
                        };

                        My.BarcodeCart.Add(Item);
                    }

                    ShowCartWindow();
                }
            }
        }
        #endregion


        private void AddUnitButton_Click(object sender, RoutedEventArgs e)
        {
            AddUnit win = new AddUnit();
            WindowHelpers.ShowDialogOwned(win, this);
        }

        private void ShowBarcodeCartButton_Click(object sender, RoutedEventArgs e)
        {
            ShowCartWindow();
        }
        #region Save Grid
        /// <summary>
        /// SAVE CHANGE
        /// </summary>

        private void SaveGrid(object sender, RoutedEventArgs e)
        {
            // Uses a Windows Forms Yes/No box, and nothing is saved unless Yes is chosen.
            if (System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Common.ConfirmSaveIrreversible"), Loc.T("Msg.Common.Warning"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                for (int i = 0; i < Products.Items.Count; i++)
                {
                    // Every row in the grid's items, which is only the rows passing the current
                    // filter, is marked `Modified`. All their columns are then written, not just
                    // the edited cells, and the products are reloaded afterwards.
                    My.Entities.Entry(Products.Items[i]).State = System.Data.Entity.EntityState.Modified;
                }
                My.Entities.SaveChanges();
                My.Entities.Products.Load();

            }
        }
        #endregion

        #region Show add items card 

        /// <summary>
        /// Enumerating the view yields only products passing the current filter. Each one not
        /// already in the cart is added with the same default print count as a single-row add.
        /// </summary>
        private void AddItemsToCard(object sender, RoutedEventArgs e)
        {

            // تكرار عبر جميع عناصر DataGrid (المنتجات)
            foreach (var item in Products.ItemsSource)
            {
                var product = item as Model.Product; // الحصول على المنتج

                if (!My.BarcodeCart.Any(x => x.Product == product))
                {
                    // Instantiate - انشاء نسخة من BarcodeCartItem
                    Decimal price;
                    Decimal.TryParse(ProductAmount.Text, out price);

                    var Item = new Model.BarcodeCartItem()
                    {
                        Product = product, // تمرير المنتج
                        Image = My.GenerateBarcode(product.Barcode), // توليد الباركود من رقم الباركود
                        AmountToPrint = Convert.ToInt32(product.StoreConnectors?.FirstOrDefault()?.Amount ?? 0)
                    };
                    My.BarcodeCart.Add(Item);  // إضافة العنصر إلى السلة
                }
            }

            // إظهار رسالة لتأكيد النجاح
            MessageBox.Show(Loc.T("Msg.Items.AddedToBarcodeCart"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Asterisk);

            // فتح نافذة السلة
            ShowCartWindow();
        }
        /// <summary>
        /// Adds only the filtered rows whose `CHK_CheckBill` checkbox is ticked. `GetCellContent`
        /// returns null for rows without a generated cell, and those rows are skipped whatever
        /// their tick state.
        /// </summary>
        private void AddSelectedItemsToCard(object sender, RoutedEventArgs e)
        {
            // تكرار عبر جميع عناصر DataGrid (المنتجات)
            foreach (var item in Products.ItemsSource)
            {
                var product = item as Model.Product; // الحصول على المنتج

                // الحصول على خلية CheckBox من العمود CHK_CheckBill
                var cellContent = (CheckBox)CHK_CheckBill.GetCellContent(item);

                // Both conditions are needed: the box must be ticked and the product must not
                // already be in the cart, matched by reference.
                if (cellContent != null)
                {
                    if (cellContent.IsChecked == true && !My.BarcodeCart.Any(x => x.Product == product))
                    {
                        // Instantiate - انشاء نسخة من BarcodeCartItem
                        Decimal price;
                        Decimal.TryParse(ProductAmount.Text, out price);

                        var Item = new Model.BarcodeCartItem()
                        {
                            Product = product, // تمرير المنتج
                            Image = My.GenerateBarcode(product.Barcode), // توليد الباركود من رقم الباركود
                            AmountToPrint = Convert.ToInt32(product.StoreConnectors?.FirstOrDefault()?.Amount ?? 0)
                        };
                        My.BarcodeCart.Add(Item);  // إضافة العنصر إلى السلة
                    }
                }
            }

            // إظهار رسالة لتأكيد النجاح
            MessageBox.Show(Loc.T("Msg.Items.AddedToBarcodeCart"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Asterisk);

            // فتح نافذة السلة
            ShowCartWindow();
        }

        #endregion
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Windows.Reports.ReportCashDraw report = new Windows.Reports.ReportCashDraw();
            WindowHelpers.ShowDialogOwned(report, this);
        }
        /// <summary>
        /// Clears name, price, cost and cash price but leaves the other fields and the combo
        /// choices, so similar products can be entered in a row.
        /// </summary>
        private void ClearItems()
        {
            ProductName.Text = "";
            ProductPrice.Text = "";
            ProductCost.Text = "";
            PriceCash.Text = "";


            // With auto code on, the next code is 1000 plus the number of grid items. That count
            // follows the current filter, so a filtered grid gives a smaller number.
            if (ch_AutoCode.IsChecked == true)
            {
                if (Products.Items.Count == 0)
                {
                    ProductId.Text = "1000";
                }
                else
                {
                    ProductId.Text = (Products.Items.Count + 1000).ToString();
                }
            }
            else if (ch_AutoCode.IsChecked == false)
            {
                ProductId.Text = "";
            }

            // Re-assigns the same filter and source, which resets the grid to
            // `MyProductsCollection` after each add or edit.
            MyProductsCollection.Filter = Products_Filter;
            Products.ItemsSource = MyProductsCollection;
        }


        /// <summary>
        /// Toggling auto code counts `Products.Local` instead: 12 cached products give "1012", and
        /// an empty cache gives "1000". Turning it off blanks the code.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (ch_AutoCode.IsChecked == true)
            {
                if (My.Entities.Products.Local.Count == 0)
                {
                    ProductId.Text = "1000";
                }
                else
                {
                    ProductId.Text = (My.Entities.Products.Local.Count + 1000).ToString();
                }
            }
            else if (ch_AutoCode.IsChecked == false)
            {
                ProductId.Text = "";
            }

        }
        #region Edit
        /// <summary>
        /// Editing
        /// </summary>
        private void btn_Edit_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no row is selected. Otherwise it switches the title and button
            // text to edit wording before loading the form.
            var product = Products.SelectedItem as Model.Product;

            if (product == null)
                return;

            GBTitle.Header = Loc.T("Msg.Items.TitleEditItem");
            SaveBtn.Content = Loc.T("Msg.Items.SaveChangesButton");

            BeginEdit(product);
        }
        /// <summary>
        /// Switches to the form tab and copies only the fields that `SaveUpdateing` reads back,
        /// along with the barcode for display. Setting `updateProduct` is what puts the save button
        /// into update mode.
        /// </summary>
        private void BeginEdit(Model.Product product)
        {
            Tabs.SelectedIndex = 0;
            ProductId.Text = product.Barcode;
            ProductName.Text = product.Name;
            ProductPrice.Text = product.Price.ToString();
            ProductQtyInPackage.Text = product.qtyinqty.ToString();
            Marka.Text = product.Marka;
            updateProduct = product;
        }
        #endregion

        private void btn_edit_items_Click(object sender, RoutedEventArgs e)
        {
            var product = Products.SelectedItem as Model.Product;
        }

        private void btn_Tr_items_Click(object sender, RoutedEventArgs e)
        {
            // Only acts when the clicked button's row holds a product. It opens `TRItems` modally
            // for that product with `false` as the second argument.
            if (sender is Button btn && btn.DataContext is Model.Product product)
            {
                TRItems win = new TRItems(product, false);
                WindowHelpers.ShowDialogOwned(win, this);
            }
        }
    }
}
