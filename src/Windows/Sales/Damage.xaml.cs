/*
 * Records damage against a menu item: the dialog opens with a quantity and accepts a lower or
 * equal one. For each related item it then logs a damage entry and reduces the linked
 * store-product stock by the per-unit amount times that quantity. Callers read Count and isSaved
 * after the window closes, and no save to the entity context happens here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using QuateFen.Model;

namespace QuateFen.Windows.Sales
{
    /// <summary>
    /// Interaction logic for Damage.xaml
    /// </summary>
    public partial class Damage : Window
    {
        public int Count = 0;
        /// <summary>
        /// Upper bound for the damaged quantity, fixed at the value passed to the constructor.
        /// </summary>
        private int startCount;
        private TheMenu menu;

        public Damage(TheMenu menu,int count)
        {
            InitializeComponent();
            Count = count;
            startCount = count;
            this.menu = menu;
            Name.Text = menu.Name;
            Amount.Text = count.ToString();
        }

        public bool isSaved;

        private void AddBtnClick(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(Amount.Text, out Count))
            {
                MessageBox.Show(Helper.Loc.T("Msg.Sales.EnterValidCount"));
                return;
            }

            // Entering more than the opening quantity is rejected; zero passes the checks below
            // and then removes no stock.
            if (Count > startCount)
            {
                MessageBox.Show(Helper.Loc.T("Msg.Sales.DamageQtyExceedsAvailable"));
                return;
            }

            if (Count < 0)
            {
                MessageBox.Show(Helper.Loc.T("Msg.Sales.EnterPositiveInteger"));
                return;
            }

            foreach (RelatedItems i in menu.RelatedItemss)
            {
                // The log reads Count, so it must run after parsing; QTY there equals the stock
                // deducted next.
                InsertPRoductLog(i.Connector,i.Amount);
                // Example: Count 3 and a related Amount of 0.25 take 0.75 off that connector.
                var am = i.Amount * Count;
                i.Connector.Amount -= am;
            }

            isSaved = true;
            Close();
        }

        void InsertPRoductLog(Store_Product_Connector connector,decimal amount)
        {
            // Price is the product's FullExport times the deducted quantity; PriceCash is copied
            // unscaled.
            My.Entities.Product_Log.Add(new Product_Log
            {
                Barcode = connector.Product.Barcode,
                ProID = connector.Product.ID,
                Name = connector.Product.Name,
                DateAdd = DateTime.Now,
                Marka = connector.Product.Marka,
                Price = connector.Product.FullExport * amount * Count,
                PriceCash = connector.Product.PriceCash,
                Shift = My.CurrentShift,
                QTY =amount * Count,
                Issuer_Username = My.Account?.Username,
                Description = menu?.Name,
                SanedType = "توالف",
                Store=connector.Store,
                Product = connector.Product
            });
        }
        void InsertPRoductLog(BillItem i)
        {
            My.Entities.Product_Log.Add(new Product_Log
            {
                Barcode = i.TheMenu.Barcode,
                ProID = i.TheMenu.ID,
                DateAdd = DateTime.Now,
                Marka = i.TheMenu.Marka,
                Price = i.Price,
                QTY = i.Amount,
                IsMenu = true,
                SanedType = "توالف",
            });
        }
    }
}
