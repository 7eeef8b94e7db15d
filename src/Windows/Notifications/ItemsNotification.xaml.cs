/*
 * Manages a stock alert window over the shared entity context in My.Entities, listing
 * store-product rows whose Amount has fallen to or below their product's Demandlimit. The grid's
 * view is built once in the constructor over Stores_Products.Local and narrowed again by the
 * search text through Products_Filter. Several panels act on the same context: one creates a
 * product with its first store row, one restocks an existing row or opens it in another store, and
 * one edits a product's prices and details. Each of these calls SaveChanges at once. Mode buttons
 * switch panels by the clicked button's Uid, and a barcode cart window is shared through
 * My.CartWindow.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using QuateFen.Helper;
using QuateFen.Model;
using QuateFen.Windows.Reports;

namespace QuateFen.Windows.Notifications
{
    public partial class ItemsNotification : Window
    {
        public ItemsNotification()
        {
            InitializeComponent();
            // Load fills the Local collections of Products and Stores_Products, so the low-stock
            // query and the duplicate and ID checks below see the rows. Stores, Suppliers and
            // Units are bound below to their Local contents as they stand, because this
            // constructor does not load them.
            My.Entities.Products.Load();
            My.Entities.Stores_Products.Load();

            // Setting DataContext to the window lets bindings resolve against its own properties,
            // such as ProductsFilterString.
            DataContext = this;
            // The alert's own view of the low-stock rows: a row counts as low stock when Amount is
            // at or below the product's Demandlimit (5 on hand with a limit of 5 is listed, 6 is
            // not). The store windows' filters on the default view of Local do not reach it.
            MyProductsCollection = System.Windows.Data.CollectionViewSource.GetDefaultView(My.Entities.Stores_Products.Local.Where(x => x.Amount <= x.Product.Demandlimit));
            // The filter runs on top of the Where clause, so a row is shown only when it is low on
            // stock and also matches the search text.
            MyProductsCollection.Filter = Products_Filter;
            Products.ItemsSource = MyProductsCollection;


            _store.ItemsSource = My.Entities.Stores.Local;
            _store.DisplayMemberPath = "Name";
            _creditor.ItemsSource = My.Entities.Suppliers.Local;
            _creditor.DisplayMemberPath = "Name";
            _store2.ItemsSource = My.Entities.Stores.Local;
            _store2.DisplayMemberPath = "Name";
            _creditor2.ItemsSource = My.Entities.Suppliers.Local;
            _creditor2.DisplayMemberPath = "Name";
            com_we7da.ItemsSource = My.Entities.Units.Local;
            com_we7da.DisplayMemberPath = "Type_Unit";
            Marka.ItemsSource = GroupRules.LiveView(true);
            Marka.DisplayMemberPath = "Type_Group";
            Marka_Perview.ItemsSource = GroupRules.LiveView(true);
            Marka_Perview.DisplayMemberPath = "Type_Group";
            com_we7da_Perview.ItemsSource = My.Entities.Units.Local;
            com_we7da_Perview.DisplayMemberPath = "Type_Unit";
            dt_Dateend.SelectedDate = DateTime.Now;
        }


        /// <summary>
        /// The null check lets a refresh be asked for before MyProductsCollection exists, and
        /// nothing happens then.
        /// </summary>
        private void FilterCollection(System.ComponentModel.ICollectionView collection)
        {
            if (collection != null)
            {
                collection.Refresh();
            }
        }
        public System.ComponentModel.ICollectionView MyProductsCollection { get; set;}

        private string _productsFilterString;

        /// <summary>
        /// Each new value reruns Products_Filter over the view through Refresh. No change
        /// notification is raised, so the setter itself is the only path that applies a new search.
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
        /// A match can cross field borders, because the three values are joined with single spaces.
        /// For example, a product named Milk with barcode 6221 and ID 15 gives "milk 6221 15",
        /// which matches "622", " MILK " after trimming, and "k 6". Objects that are not
        /// Store_Product_Connector are hidden.
        /// </summary>
        public bool Products_Filter(object obj)
        {
            Store_Product_Connector product = obj as Store_Product_Connector;
            // Rows whose product has a null Name always pass. The search text and the joined
            // name, barcode and ID text are both lower-cased, so the match ignores case.
            if (product != null)
                return string.IsNullOrEmpty(ProductsFilterString) || product.Product.Name == null ||
                        string.Format("{0} {1} {2}", product.Product.Name,
                                                     product.Product.Barcode,
                                                     product.Product.ID).ToLower().Contains(ProductsFilterString.Trim().ToLower());
            return false;
        }
        private void AddNewProduct_Click(object sender, RoutedEventArgs e)

        {
            // The add is refused with the support message when any loaded product has ID 10000 or
            // any loaded bill item has ID 1000000. These checks run before any of the selections
            // are read.
            if (My.Entities.Products.Local.Any(x => x.ID == 10000))
            {
                MessageBox.Show(Loc.T("Msg.ItemsNotification.ContactSupport"));
                return;
            }
            if (My.Entities.BillItems.Local.Any(x => x.ID == 1000000))
            {
                MessageBox.Show(Loc.T("Msg.ItemsNotification.ContactSupport"));
                return;
            }
            var store = _store.SelectedItem as Store;
            if (store == null)
            {
                MessageBox.Show(Loc.T("Msg.ItemsNotification.SelectStore"));
                return;
            }
            var sup = _creditor.SelectedItem as Supplier;
            if (sup == null)
            {
                MessageBox.Show(Loc.T("Msg.ItemsNotification.SelectSupplier"));
                return;
            }
            if (!(com_we7da.SelectedItem is Unit))
            {
                MessageBox.Show(Loc.T("Msg.ItemsNotification.SelectUnit"));
                return;
            }

            // A field that fails to parse is left at zero; for example, an amount of "abc" stores
            // 0. A date that fails to parse becomes DateTime.MinValue.
            decimal amount, price,pricegomlaValue, pricecash, pricegomlaagel, cost, halfexport; DateTime dateend;
             decimal.TryParse(ProductAmount.Text, out amount);
            decimal.TryParse(ProductPrice.Text, out price);
            decimal.TryParse(pricegomla.Text, out pricegomlaValue);
            decimal.TryParse(PriceCash.Text, out pricecash);
            decimal.TryParse(PriceGomlaAgel.Text, out pricegomlaagel);
            decimal.TryParse(ProductCost.Text, out cost);
            DateTime.TryParse(dt_Dateend.Text, out dateend);
            decimal.TryParse(ProductHalfExportPrice.Text, out halfexport);
            decimal desc; decimal.TryParse(m2as.Text, out desc);
            var product = new Product
            {
                Barcode = ProductId.Text
                                     ,
                Name = ProductName.Text,
                Price = price,
                FullExport = cost,
                HalfExport = halfexport,
                PriceGomla = pricegomlaValue,
                PriceCash = pricecash,
                PriceGomlaAgel = pricegomlaagel,
                Marka = Marka.Text,
                Type_QTY = com_we7da.Text, DateAdd = DateTime.Now, DateEnd = dateend,

            };

            var store_product = new Store_Product_Connector()
            {
                Amount = amount,
                Store = store,
                Product = product,
                Supplier = sup
            };
            // The barcode check runs before anything is linked into the context, so a refused
            // product leaves no unsaved entity behind. It compares only against loaded products
            // and is exact. Two products with empty barcodes therefore collide, while "ab1" and
            // "AB1" do not.
            if (My.Entities.Products.Local.Any(x => x.Barcode == product.Barcode))
            {
                MessageBox.Show(Loc.T("Msg.ItemsNotification.ItemExists"));
                return;
            }
            // The connector is added to both the store's and the product's collections. Adding the
            // product to the set then brings the whole graph into the context as Added, so one
            // SaveChanges inserts the product and its store row together.
            store.Product_Connectors.Add(store_product);
            product.StoreConnectors.Add(store_product);
            My.Entities.Products.Add(product);


            My.Entities.SaveChanges();

            MessageBox.Show(Loc.T("Msg.ItemsNotification.ItemAdded"));
        }
        /// <summary>
        /// Saves the edit panel back onto the product whose ID is typed in ProductIdi_Perview. If
        /// that text does not parse, the ID becomes 0. When no loaded product matches, nothing is
        /// saved and no message is shown.
        /// </summary>
        private void SaveProducts_Click(object sender, RoutedEventArgs e)
        {
            decimal price, cost, discount; int itemsid;
            int.TryParse(ProductIdi_Perview.Text, out itemsid);
            decimal.TryParse(ProductPrice_Perview.Text, out price);
            decimal.TryParse(ProductCost_Perview.Text, out cost);
            decimal.TryParse(ProductDisc_Perview.Text, out discount);

            var proditems =
                My.Entities.Products.Local.FirstOrDefault(x => x.ID == itemsid);
            if (proditems != null)
            {
                proditems.Price = price;
                proditems.FullExport = cost;
                proditems.Name = ProductName_Perview.Text;
               proditems.Marka = Marka_Perview.Text;
                proditems.Type_QTY = com_we7da_Perview.Text;
                // The panel must have a date selected, because Value is read straight from
                // SelectedDate.
                proditems.DateEnd = dt_Dateend_Perview.SelectedDate.Value;

                proditems.Discount = discount;
                // After Attach, the entry is set to Modified, which marks every property as
                // changed, so the update writes all columns rather than only the ones edited here.
                My.Entities.Products.Attach(proditems);
                My.Entities.Entry(proditems).State = EntityState.Modified;
                My.Entities.SaveChanges();
                MessageBox.Show(Loc.T("Msg.ItemsNotification.ChangesSaved"));

                // After a save, the save button and the edit box are collapsed; they are made
                // visible again only when an edit button is clicked.
                btn_SaveEdit.Visibility = Visibility.Collapsed;
                groub_Box_AddItems.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Restocks the item chosen in ProductName2. The quantity must parse, unlike the first add
        /// panel, where a bad number silently becomes zero.
        /// </summary>
        private void AddNewProduct2_Click(object sender, RoutedEventArgs e)
        {

            var store = _store2.SelectedItem as Store;
            if (store == null)
            {
                MessageBox.Show(Loc.T("Msg.ItemsNotification.SelectStore"));
                return;
            }
            var sup = _creditor2.SelectedItem as Supplier;
            if (sup == null)
            {
                MessageBox.Show(Loc.T("Msg.ItemsNotification.SelectTheSupplier"));
                return;
            }
            var con = ProductName2.SelectedItem as Store_Product_Connector;
            if (con == null)
            {
                MessageBox.Show(Loc.T("Msg.ItemsNotification.SelectItem"));
                return;
            }
            var pro = con.Product;


            decimal amountnumber;
            if (!decimal.TryParse(ProductAmount2.Text, out amountnumber))
            {

                MessageBox.Show(Loc.T("Msg.ItemsNotification.EnterQty"));
                return;
            }
            // When the chosen store is the row's own store, the quantity is added in place: a row
            // in store A holding 3, plus 5 for store A, becomes 8. For any other store, a new row
            // is opened with only the new quantity, so adding 5 for store B creates a row of 5 and
            // leaves A at 3. The chosen supplier is used only for that new row.
            if (con.Store.ID == store.ID)
            {
                con.Amount += amountnumber;
                My.Entities.Entry(con).State = EntityState.Modified;
            }
            else
            {
                con = new Store_Product_Connector
                {
                    Amount = amountnumber,
                    Product = pro,
                    Store = store,
                    Supplier = sup
                };
                pro.StoreConnectors.Add(con);
                My.Entities.Entry(pro).State = EntityState.Modified;
            }

            My.Entities.SaveChanges();
            // Refresh re-enumerates the Where query over Local, so a row restocked above its
            // Demandlimit drops out of the grid, and a new low row can appear in it.
            MyProductsCollection.Refresh();
            MessageBox.Show(Loc.T("Msg.ItemsNotification.ItemAdded"));
        }

        private void ProductName2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void ProductPrice_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void AddUnitButton_Click(object sender, RoutedEventArgs e)
        {
            var unitwin = new AddUnit();
            unitwin.ShowDialogOwned(this);
        }

        private void Products_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        /// <summary>
        /// Adds the clicked row's product to the shared barcode cart unless the cart already holds
        /// that same product object. The cart window opens either way.
        /// </summary>
        private void AddToBarcodeCartButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                var dataContext = button.DataContext;
                var product = dataContext as Product;
                if (product != null)
                {
                    if (!My.BarcodeCart.Any(x => x.Product == product))
                    {
                        decimal t_decimal;
                        decimal.TryParse(ProductAmount.Text, out t_decimal);

                        var toAdd = new BarcodeCartItem()
                        {
                            Product = product,
                            Image = My.GenerateBarcode(product.Barcode),
                            AmountToPrint = Convert.ToInt32(product.StoreConnectors.First().Amount),
                        };
                        My.BarcodeCart.Add(toAdd);
                    }
                    ShowCartWindow();

                }
            }
        }

        /// <summary>
        /// Keeps one cart window in My.CartWindow, creating it on first use and showing that same
        /// instance on later calls.
        /// </summary>
        private void ShowCartWindow()
        {
            if (My.CartWindow == null)
            {
                My.CartWindow = new BarcodeGeneratorCart();
            }
            My.CartWindow.Show();
        }

        private void ShowBarcodeCartButton_Click(object sender, RoutedEventArgs e)
        {
            ShowCartWindow();
        }
        /// <summary>
        /// Builds a one-paragraph, centred label with the product name, its barcode image stretched
        /// to a height of 20, and a price line.
        /// </summary>
        private FlowDocument generateDocument(BarcodeCartItem item)
        {
            var document = new FlowDocument(new Paragraph()
            {
                Margin = new Thickness(0),
                Inlines =
                {
                    new Run(item.Product.Name),
                    new Image()
                    {
                        Source = item.Image,
                        Stretch = Stretch.Fill,
                        Height = 20,
                    },
                    new Run($"السعر : {item.Product.Price}"),

                },
                TextAlignment = TextAlignment.Center
            })
            {
                TextAlignment = TextAlignment.Center
            };

            return document;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Opens the ReportStore window through ShowDialogOwned, passing this window in.
            var reportWin = new ReportStore();
            reportWin.ShowDialogOwned(this);
        }

        private void AddNewSupliter(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            var unitwin = new AddUnit();
            unitwin.ShowDialogOwned(this);
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Switches to the edit layout, then copies the clicked row's Product into the edit fields.
        /// The fields are filled only when the button's DataContext is a Product; otherwise the
        /// panels switch and the fields keep their old text.
        /// </summary>
        private void Btn_edit_items_Click(object sender, RoutedEventArgs e)
        {
            groub3.Visibility = Visibility.Collapsed;
            groub_Box_AddItems.Visibility = Visibility.Visible;
            groub_Box_Report_Save.Visibility = Visibility.Visible;
            btn_SaveEdit.Visibility = Visibility.Visible;
            btn_Etmam_El3mlya.Visibility = Visibility.Collapsed;
            btn_Print_ReportItems.Visibility = Visibility.Collapsed;
            var button = sender as Button;
            if (button != null)
            {
                var product = button.DataContext as Product;
                if (product != null)
                {
                    ProductIdi_Perview.Text = product.ID.ToString();
                    ProductName_Perview.Text = product.Name.ToString();
                    ProductPrice_Perview.Text = product.Price.ToString();
                    ProductCost_Perview.Text = product.FullExport.ToString();
                    dt_Dateend_Perview.SelectedDate = product.DateEnd;
                     com_we7da_Perview.Text = product.Type_QTY.ToString();
                     Marka_Perview.Text = product.Marka.ToString();
                    ProductDisc_Perview.Text = product.Discount.ToString();

                }
            }
        }

        /// <summary>
        /// Every mode button also puts the low-stock view back in the grid before switching panels.
        /// </summary>
        private void Button_Click_17(object sender, RoutedEventArgs e)
        {
            Products.ItemsSource = MyProductsCollection;
            MyProductsCollection.Refresh();
            {
                // The clicked button's Uid selects the layout: 0 shows the add panel, 1 the edit
                // panel, and 2 groub3 with imgtrac. Uids 3 to 5 leave the panels as they are.
                switch (int.Parse(((Button)e.Source).Uid))
                {
                    case 0:
                        groub1.Visibility = Visibility.Visible;
                        imgAdditems.Visibility = Visibility.Visible;
                        imgtrac.Visibility = Visibility.Collapsed;
                        groub3.Visibility = Visibility.Collapsed;
                        groubEditItems.Visibility = Visibility.Collapsed;
                        break;
                    case 1:
                        groub1.Visibility = Visibility.Collapsed;
                        imgAdditems.Visibility = Visibility.Collapsed;
                        imgtrac.Visibility = Visibility.Collapsed;
                        groub3.Visibility = Visibility.Collapsed;
                        groubEditItems.Visibility = Visibility.Visible;
                        break;
                    case 2:
                        groub1.Visibility = Visibility.Collapsed;
                        imgAdditems.Visibility = Visibility.Collapsed;
                        groubEditItems.Visibility = Visibility.Collapsed;
                        imgtrac.Visibility = Visibility.Visible;
                        groub3.Visibility = Visibility.Visible;
                        break;
                    case 3:
                        break;
                    case 4:
                        break;
                    case 5:
                        break;
                }
            }
        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            // The filtered view keeps the low-stock rule (Amount at or below Demandlimit) and the
            // search text.
            Products.ItemsSource = MyProductsCollection;
            MyProductsCollection.Refresh();
        }

        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            // Closing ends the window; any change already passed to SaveChanges stays saved.
            Close();
        }
    }
}
