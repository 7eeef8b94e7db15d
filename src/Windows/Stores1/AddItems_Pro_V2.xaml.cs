/*
 * Adds a new stock item from a single form. The constructor loads the lookup tables into the
 * shared My.Entities context and binds the combo boxes to their Local collections. InsertItems
 * validates the form and builds a Product, its store connector, an opening-balance log entry and a
 * menu entry, then saves them and adds a RelatedItems row in a second save. NextFreeCode supplies
 * numeric codes while auto-coding is checked. The quantity handlers keep ProductAmount and
 * ProductQtyK in step through ProductQtyInPackage, with Ch_QTYM and Ch_QTYK choosing which box is
 * the input and which is computed.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using QuateFen.Helper;
using QuateFen.Model;
using QuateFen.Windows.Suppliers;
using QuateFen.Windows.Units;
using Microsoft.Win32;
using MessageBox = System.Windows.MessageBox;

namespace QuateFen.Windows.Stores1
{
    public partial class AddItems_Pro_V2 : Window
    {
        public AddItems_Pro_V2()
        {
            InitializeComponent();
            // Each Load pulls a whole table into the context so the Local collections used below,
            // in InsertItems and in NextFreeCode hold its rows. Menus and BillItems are not loaded
            // here, so their Local collections contain only what the context already tracks.
            My.Entities.Suppliers.Load();
            My.Entities.Stores.Load();
            My.Entities.Stores_Products.Load();
            My.Entities.Products.Load();
            My.Entities.Units.Load();
            My.Entities.Groups.Load();
            // The store whose Name equals this literal is left out of the choice list; the filter
            // runs over Local when the combo box enumerates it.
            _store.ItemsSource = My.Entities.Stores.Local.Where(x => x.Name != "مخزن المحذوفات");
            _store.DisplayMemberPath = "Name";
            // Preselects the last listed store; with no stores Count - 1 is -1, which leaves
            // nothing selected.
            _store.SelectedIndex = _store.Items.Count - 1;
            _creditor.ItemsSource = My.Entities.Suppliers.Local;
            _creditor.DisplayMemberPath = "Name";
            com_we7da.ItemsSource = My.Entities.Units.Local;
            com_we7da.DisplayMemberPath = "Type_Unit";
            Marka.ItemsSource = GroupRules.LiveView(true);
            Marka.DisplayMemberPath = "Type_Group";
        }

        void Clearitems()
        {
            ProductName.Text = "";
            ProductCost.Text = "";
            ProductPrice.Text = "";
            PriceCash.Text = "";
            ProductAmount.Text = "";
        }

        // يُولّد الكود الرقمي التالي غير المستخدم في الأصناف وقائمة الطعام
        string NextFreeCode()
        {
            // Starting at 999 makes the first generated code 1000 when no numeric barcode is above
            // 999. Example: barcodes "1500", "abc" and "200000000" give max 1500 and the result
            // "1501".
            long max = 999;
            foreach (string code in My.Entities.Products.Local.Select(p => p.Barcode)
                .Concat(My.Entities.Menus.Local.Select(m => m.Barcode)))
            {
                // Non-numeric codes fail TryParse and are skipped, and values of 100000000 or more
                // are ignored so a long numeric barcode does not move the sequence; menu entries
                // count whether deleted or not.
                if (long.TryParse(code, out long n) && n > max && n < 100000000L)
                    max = n;
            }
            return (max + 1).ToString();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so the indeterminate state changes nothing.
            if (ch_AutoCode.IsChecked == true) { ProductId.Text = NextFreeCode(); }
            else { if (ch_AutoCode.IsChecked == false) { ProductId.Text = ""; } }
        }

        private void Com_we7da_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var unitselect = com_we7da.SelectedItem as Unit;
            // An empty selection shows an error and leaves the quantity panels as they were.
            if (unitselect == null)
            {
                MessageBox.Show(Loc.T("Msg.Items.SelectUnit"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Error); return;
            }
            // The two sales-type literals choose the layout: the first shows the package grid and
            // package-count box and switches to amount-as-input mode through Ch_QTYM, the second
            // hides them. Both reset ProductQtyInPackage to 1; any other value leaves the form
            // unchanged.
            if (unitselect.Type_Sales == "التجزئة")
            {
                Grid_Qty_in_Qty.Visibility = Visibility.Visible;
                ProductQtyInPackage.Text = "1";
                Ch_QTYM.IsChecked = true;
                lab_Qty.Visibility = Visibility.Visible;
                ProductQtyK.Visibility = Visibility.Visible;
            }

            if (unitselect.Type_Sales == "الوحدة")
            {
                Grid_Qty_in_Qty.Visibility = Visibility.Hidden;
                ProductQtyInPackage.Text = "1";
                lab_Qty.Visibility = Visibility.Hidden;
                ProductQtyK.Visibility = Visibility.Hidden;
            }
        }

        void InsertItems()
        {
            // The group with ID 1 is attached to the new menu entry; if none is in Local the entry
            // gets a null group.
            var gropRules = My.Entities.Groups.Local.FirstOrDefault(g => g.ID == 1);
            // These fixed-ID checks stop the insert with a contact-support message once a product
            // with ID 10000 or a bill item with ID 1000000 is in the local cache.
            if (My.Entities.Products.Local.Any(x => x.ID == 10000))
            {
                MessageBox.Show(Loc.T("Msg.AddItems_Pro_V2.ContactSupport")); return;
            }
            if (My.Entities.BillItems.Local.Any(x => x.ID == 1000000))
            {
                MessageBox.Show(Loc.T("Msg.AddItems_Pro_V2.ContactSupport")); return;
            }
            // Validation stops at the first failure in this order: code, store, supplier, reorder
            // level; name, prices and amount are not required.
            if (ProductId.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Items.EnterItemCode"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Error); return;
            }
            var Myselect = _store.SelectedItem as Store;
            var Mysupplier = _creditor.SelectedItem as Supplier;
            if (Myselect == null)
            {
                MessageBox.Show(Loc.T("Msg.Items.SelectStore"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Error); return;
            }
            if (Mysupplier == null)
            {
                MessageBox.Show(Loc.T("Msg.Items.SelectSupplier2"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Error); return;
            }

            if (txt_Limted_Qty.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Items.EnterReorderLevel"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Error); return;
            }
            // The TryParse results are ignored, so empty or unparsable numbers become 0 and an
            // unparsable end date becomes DateTime.MinValue.
            decimal.TryParse(ProductAmount.Text, out decimal productAmount);
            decimal.TryParse(ProductPrice.Text, out decimal productprice);
            decimal.TryParse(pricegomla.Text, out decimal priceGomla);
            decimal.TryParse(PriceCash.Text, out decimal pricemajjar);
            decimal.TryParse(PriceGomlaAgel.Text, out decimal pricegomlaAgel);
            decimal.TryParse(ProductCost.Text, out decimal productCost);
            DateTime.TryParse(dt_Dateend.Text, out DateTime dateend);
            decimal.TryParse(ProductHalfExportPrice.Text, out decimal halfExportPrice);
            decimal.TryParse(m2as.Text, out decimal m2);
            int.TryParse(txt_Limted_Qty.Text, out int limetqty);
            int.TryParse(ProductQtyInPackage.Text, out int qtyInPackage);

            // Discount is fixed at zero and Marka at a literal category; Type_QTY stores the unit
            // combo's displayed text, not the Unit object.
            var products = new Product
            {
                Barcode = ProductId.Text,
                Name = ProductName.Text,
                Price = productprice,
                FullExport = productCost,
                HalfExport = halfExportPrice,
                Discount = default(decimal),
                qtyinqty = qtyInPackage,  //العدد داخل العلبة
                PriceGomla = priceGomla,
                PriceCash = pricemajjar,
                PriceGomlaAgel = pricegomlaAgel,
                Marka = "المنتجات",
                Type_QTY = com_we7da.Text,
                DateAdd = DateTime.Now,
                DateEnd = dateend,
                Demandlimit = limetqty
               
            };
            // The connector carries the opening amount and ties product, store and supplier
            // together; it is added to both the store's and the product's collections before
            // saving.
            var products_Store = new Store_Product_Connector
            {
                Amount = productAmount,
                Store = Myselect,
                Product = products,
                Supplier = Mysupplier
            };
            var products_Log = new Product_Log
            {
                Barcode = ProductId.Text,
                Name = ProductName.Text,
                ProID = My.Entities.Stores_Products.Count() + 1,
                Shift = My.CurrentShift,
                DateAdd = DateTime.Now,
                Marka = "المنتجات",
                Price = productCost,
                PriceCash = productCost,
                QTY = productAmount,
                SanedType = "رصيد إفتتاحي للصنف",
                Product = products_Store.Product,
                Store = Myselect
            };

            var theMenu = new TheMenu
            {
                Barcode = products.Barcode,
                Name = products.Name,
                Price = productprice,
                Marka = "المنتجات",
                SelectedConnectorGroup = gropRules,
                Image = null
            };

            // Duplicate checks run after the objects are built but before anything is added to the
            // context, so a rejected code leaves no pending changes. Any product with the same
            // barcode blocks; on the menu only non-deleted entries do.
            if (My.Entities.Products.Local.Any(x => x.Barcode == products.Barcode))
            {
                MessageBox.Show(Loc.T("Msg.Items.BarcodeExists"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (My.Entities.Menus.Local.Any(x => x.Barcode == products.Barcode && !x.Deleted))
            {
                MessageBox.Show(Loc.T("Msg.Items.CodeUsedByMenuItem"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            My.Entities.Menus.Add(theMenu);
            Myselect.Product_Connectors.Add(products_Store);
            products.StoreConnectors.Add(products_Store);
            My.Entities.Products.Add(products);
            My.Entities.Product_Log.Add(products_Log);
            // This first save writes menu entry, product, connector and log together; RelatedItems
            // is built only afterwards so it reads products.ID from the saved product.
            My.Entities.SaveChanges();

            // Links the menu entry to the product's store connector with Amount 1 and is written
            // by a second SaveChanges; if that save fails, the first batch stays saved.
            var relatedItems = new RelatedItems()
            {
                DateAdd = DateTime.Now,
                Amount = 1,
                ProductId = products.ID,
                TheMenu = theMenu,
                Connector = products_Store
            };
            My.Entities.RelatedItems.Add(relatedItems);
            My.Entities.SaveChanges();

            MessageBox.Show(Loc.T("Msg.Items.AddedSuccessfully"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Information);
            // Only name, cost, price, cash price and amount are cleared; store, supplier, unit,
            // reorder level and the other price fields carry over to the next item.
            Clearitems();
            ProductName.Focus();
            // The product just saved is now in Products.Local, so a numeric auto code yields the
            // next number up, e.g. after "1501" comes "1502".
            if (ch_AutoCode.IsChecked == true) { ProductId.Text = NextFreeCode(); }
            else { if (ch_AutoCode.IsChecked == false) { ProductId.Text = ""; } }

        }



        private void AddNewProduct_Click(object sender, RoutedEventArgs e)
        {
            InsertItems();
        }

        private void Button_Click_7(object sender, RoutedEventArgs e)
        {
            WindowHelpers.ShowDialogOwned(new AddUnits(), this);
        }

        private void AddNewSupliter(object sender, RoutedEventArgs e)
        {
            WindowHelpers.ShowDialogOwned(new AddSuppliers(), this);
            // After the dialog closes the supplier list is rebound to a ToList snapshot, which no
            // longer follows Suppliers.Local.
            _creditor.ItemsSource = My.Entities.Suppliers.ToList();
        }

        private void Ch_QTYK_Checked(object sender, RoutedEventArgs e)
        {
            // Ch_QTYK and Ch_QTYM work as a pair: the checked one decides whether ProductAmount or
            // ProductQtyK is the editable input, and the other checkbox is cleared.
            if (Ch_QTYK.IsChecked ?? false)
            {
                Ch_QTYM.IsChecked = false;
                ProductAmount.IsEnabled = false;
                ProductQtyK.IsEnabled = true;
                St_Q_K.Visibility = Visibility.Visible;
            }
            else if (Ch_QTYM.IsChecked ?? false)
            {
                Ch_QTYK.IsChecked = false;
                ProductAmount.IsEnabled = true;
                ProductQtyK.IsEnabled = false;
                St_Q_K.Visibility = Visibility.Visible;
            }
        }

        private void Ch_QTYM_Checked(object sender, RoutedEventArgs e)
        {
            // Same switching as Ch_QTYK_Checked, handled from the Ch_QTYM side.
            if ((Ch_QTYK.IsChecked ?? false) && !(Ch_QTYM.IsChecked ?? false))

            {
                Ch_QTYM.IsChecked = false;
                ProductAmount.IsEnabled = false;
                ProductQtyK.IsEnabled = true;
                St_Q_K.Visibility = Visibility.Visible;

            }
            else if (Ch_QTYM.IsChecked ?? false)
            {
                Ch_QTYK.IsChecked = false;
                ProductAmount.IsEnabled = true;
                ProductQtyK.IsEnabled = false;
                St_Q_K.Visibility = Visibility.Visible;
            }
        }

        private void ProductAmount_TextChanged(object sender, TextChangedEventArgs e)
        {


            // With an empty package count a message appears on every keystroke and nothing is
            // computed.
            if (ProductQtyInPackage.Text == "") { MessageBox.Show(Loc.T("Msg.Items.InvalidPackQuantity")); return; }

            if (Ch_QTYM.IsChecked ?? false)
            {
                ProductQtyK.Text = "";
                ProductQtyK.IsEnabled = false;
                decimal.TryParse(ProductAmount.Text, out decimal totalUnits);
                decimal.TryParse(ProductQtyInPackage.Text, out decimal Mynum);
                // In amount-input mode ProductQtyK is derived: amount 3 with 12 per package gives
                // "36.00". Writing ProductQtyK.Text raises ProductQtyK_TextChanged, which acts
                // only while Ch_QTYK is checked, so it does not write back here.
                var totalChunks = totalUnits * Mynum;

                ProductQtyK.Text = (totalChunks.ToString("F2"));
            }

        }

        private void ProductQtyK_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on DataContext changes rather than typing, and writes the product without the
            // F2 format the TextChanged handlers use.
            decimal.TryParse(ProductQtyK.Text, out decimal intValue);
            decimal.TryParse(ProductQtyInPackage.Text, out decimal Mynum);
            var result = intValue * Mynum;
            ProductAmount.Text = result.ToString();
        }

        private void ProductQtyK_TextChanged(object sender, TextChangedEventArgs e)
        {


            if (ProductQtyInPackage.Text == "") { MessageBox.Show(Loc.T("Msg.Items.InvalidPackQuantity")); return; }
            if (Ch_QTYK.IsChecked ?? false)
            {
                ProductAmount.Text = "";
                ProductAmount.IsEnabled = false;
                decimal.TryParse(ProductQtyK.Text, out decimal inProductQtyK);
                decimal.TryParse(ProductQtyInPackage.Text, out decimal Mynum);
                // In package-input mode the amount is derived the same way: 2 with 12 per package
                // gives "24.00". Clearing and setting ProductAmount.Text raise
                // ProductAmount_TextChanged, which acts only while Ch_QTYM is checked.
                var totalChunks =  inProductQtyK  * Mynum ;
             
                ProductAmount.Text = (totalChunks.ToString("F2"));
            }
        }

        private void ProductAmount_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Also runs only on DataContext changes; unlike ProductAmount_TextChanged it makes
            // ProductQtyK read-only instead of disabling it.
            if (Ch_QTYM.IsChecked ?? false)
            {
                ProductQtyK.Text = "";
                ProductQtyK.IsReadOnly = true;
                decimal.TryParse(ProductAmount.Text, out decimal intValue);
                decimal.TryParse(ProductQtyInPackage.Text, out decimal Mynum);
                var result = intValue * Mynum;
                ProductQtyK.Text = result.ToString();
            }

        }

    }
}
