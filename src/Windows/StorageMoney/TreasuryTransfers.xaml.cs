/*
 * Lists money transfer requests that have not yet been received, with a text filter, and lets the
 * user mark one received under the current shift. The view wraps a query over the shared context's
 * tracked requests, and setting UnitsFilterString refreshes it through Units_Filter. On close, any
 * tracked entity left Modified is reverted, so unsaved edits do not reach later saves on the
 * shared context.
 */
using QuateFen.Helper;
using QuateFen.Model;
using System;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace QuateFen.Windows.StorageMoney
{
    public partial class TreasuryTransfers : Window
    {
        public TreasuryTransfers()
        {
            InitializeComponent();
            DataContext = this;
            // This binding is replaced below by the filtered request view.
            Units.ItemsSource = My.Entities.RasedEs.Local;


            // The requests are loaded first; otherwise Local holds only those added in this session.
            My.Entities.AccRequestSMoneys.Load();
            // The Where is a deferred query, so each Refresh runs it again, and a request marked
            // received drops out of the list.
            MyUnitsCollection = CollectionViewSource.GetDefaultView(My.Entities.AccRequestSMoneys.Local.Where(x => x.OrderStatus != "تم الإستلام"));
            MyUnitsCollection.Filter = Units_Filter;

            Units.ItemsSource = MyUnitsCollection;
        }

        /// <summary>
        /// Copies original values back and marks the entry Unchanged. Added and Deleted entries are
        /// left as they are.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            foreach (var entry in My.Entities.ChangeTracker.Entries().Where(x => x.State != EntityState.Unchanged).ToList())
            {
                if (entry.State == EntityState.Modified)
                {
                    entry.CurrentValues.SetValues(entry.OriginalValues);
                    entry.State = EntityState.Unchanged;
                }
            }
            base.OnClosed(e);
        }
        private void Stores_BeginEdit(object sender, RoutedEventArgs e)
        {

        }

        private void SaveProducts(object sender, RoutedEventArgs e)
        {
        }

        private void Items_BeginEdit(object sender, RoutedEventArgs e)
        {
        }


        private void FilterCollection(ICollectionView collection)
        {
            if (collection != null)
                collection.Refresh();

        }
        private string _UnitsFilterString;
        public ICollectionView MyUnitsCollection { get; set; }
        /// <summary>
        /// Each assignment re-runs Units_Filter over every item.
        /// </summary>
        public string UnitsFilterString
        {
            get { return _UnitsFilterString; }
            set
            {
                _UnitsFilterString = value;
                FilterCollection(this.MyUnitsCollection);
            }


        }

        /// <summary>
        /// Matches case-insensitively inside the username joined with the ID: user "ali" with ID 12
        /// gives "ali12", which matches "I1". An empty filter or a null username shows the row.
        /// </summary>
        public bool Units_Filter(object obj)
        {
            if (!(obj is AccRequestSMoney AccRequestSMoneys))
                return false;
            else if (string.IsNullOrEmpty(UnitsFilterString))
                return true;
            else if (AccRequestSMoneys.Issuer.Username == null)
                return true;
            else
                return $"{AccRequestSMoneys.Issuer.Username}{AccRequestSMoneys.ID}".ToLower().Contains(UnitsFilterString.Trim().ToLower());
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();

        }
        /// <summary>
        /// The clicked button's DataContext is its row's request. After the user confirms, the
        /// tracked instance with that ID is marked received, given the current shift, saved and
        /// dropped from the view by the refresh.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var buttonD = sender as Button;
            if (buttonD is null) return;
            var AccRequestSMoneyObj = buttonD.DataContext as AccRequestSMoney;
            if (AccRequestSMoneyObj is null) return;
            if (System.Windows.MessageBox.Show(Loc.T("Msg.Safe.ConfirmReceiveToDrawer"), Loc.T("Common.Confirm"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            var idReq = AccRequestSMoneyObj.ID;
            var req = My.Entities.AccRequestSMoneys.Local.FirstOrDefault(x => x.ID == idReq);
            if (req != null)
            {
                req.OrderStatus = "تم الإستلام";
                req.Shift = My.CurrentShift;
                My.Entities.Entry(req).State = EntityState.Modified;
                My.Entities.SaveChanges();
                MessageBox.Show(Loc.T("Msg.Safe.ReceivedSuccessfully"));
                MyUnitsCollection.Refresh();
            }
        }
    }
}
